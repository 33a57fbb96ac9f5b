using System.Text;

namespace Atom.Core
{
    public static class StringTools
    {
        /// <summary>
        /// The Windows ANSI code page of western Europe (1252).
        /// </summary>
        public static Encoding DefaultWindowsEncoding { get; } = Encoding.GetEncoding(1252);
    }
}
