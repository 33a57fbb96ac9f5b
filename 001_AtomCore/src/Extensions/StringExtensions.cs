/*
 * Hashes a string's UTF-8 bytes with MD5 and returns the digest as lowercase hexadecimal.
 */
using System.Security.Cryptography;
using System.Text;

namespace Atom.Core.Extensions
{
    public static class StringExtensions
    {
        public static string ToMD5(this string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputBytes);

                var sb = new StringBuilder();
                foreach (var b in hash)
                {
                    // x2 pads each byte to two digits, e.g. 0x0A becomes "0a", so the result is
                    // always 32 characters.
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }
    }
}
