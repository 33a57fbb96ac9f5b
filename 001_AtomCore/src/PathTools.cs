using System.IO;

namespace Atom.Core
{
    public static class PathTools
    {
        /// <summary>
        /// The path itself when it is a directory, else its nearest existing parent; empty when there is none.
        /// </summary>
        public static string GetFirstValidDirectory(string path)
        {
            try
            {
                for (var directory = path; !string.IsNullOrEmpty(directory); directory = Path.GetDirectoryName(directory))
                {
                    if (Directory.Exists(directory))
                        return directory;
                }
            }
            catch (ArgumentException)
            {
            }
            return string.Empty;
        }
    }
}
