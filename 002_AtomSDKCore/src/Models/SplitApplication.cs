/*
 * Holds a full executable path and derives the executable's file name from it.
 */
using System.Linq;
namespace Atom.SDK.Core.Models
{
    public class SplitApplication
    {
        internal string ExeName
        {
            get
            {
                // Takes the text after the last backslash and adds .exe unless it already ends
                // with .exe in any letter case: "C:\Apps\Tool" gives "Tool.exe", "Tool.EXE" stays
                // as it is, and a null, empty or backslash-terminated path gives "".
                if (!string.IsNullOrEmpty(CompleteExePath))
                {
                    var exeName = CompleteExePath.Split('\\').Last();
                    if (!string.IsNullOrEmpty(exeName))
                    {
                        if (!exeName.ToLower().EndsWith(".exe"))
                        {
                            return exeName + ".exe";
                        }
                        return exeName;
                    }
                }

                return "";
            }
        }
        public string CompleteExePath { get; set; }
    }
}
