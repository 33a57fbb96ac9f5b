/*
 * Encrypts strings to Base64 and decrypts them back with AES in CBC mode and PKCS7 padding, and
 * also computes a SHA-512 hash. The public Decrypt and the internal Encrypt both pass SECRET_KEY
 * to private overloads that build the cipher key the same way, so text made by Encrypt round-trips
 * through Decrypt.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Atom.SDK.Core.Helpers
{
    /// <summary>
    /// This file contains cryptographic routines for the Atom Solution.
    /// </summary>
    internal class CryptoHelper
    {
        static string SECRET_KEY
        {
            get
            {
                return "<SECRET_KEY>";
            }
        }

        public static string Decrypt(string textToDecrypt)
        {
            return Decrypt(textToDecrypt, SECRET_KEY);
        }

        private static string Decrypt(string textToDecrypt, string key)
        {
            RijndaelManaged rijndaelCipher = new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 128,
                BlockSize = 128
            };

            // Malformed Base64 makes FromBase64String throw FormatException, and ciphertext that
            // does not unpad under this key makes TransformFinalBlock throw
            // CryptographicException; neither is caught here.
            byte[] encryptedData = Convert.FromBase64String(textToDecrypt);
            byte[] pwdBytes = Encoding.UTF8.GetBytes(key);
            // The key string's UTF-8 bytes are cut or zero-padded to exactly 16 bytes: a 5-byte
            // string fills bytes 0-4 and leaves 11 zeros, and a 20-byte string keeps only its
            // first 16.
            byte[] keyBytes = new byte[16];
            int len = pwdBytes.Length;
            if (len > keyBytes.Length)
            {
                len = keyBytes.Length;
            }
            Array.Copy(pwdBytes, keyBytes, len);
            rijndaelCipher.Key = keyBytes;
            rijndaelCipher.IV = keyBytes;
            byte[] plainText = rijndaelCipher.CreateDecryptor().TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            return Encoding.UTF8.GetString(plainText);
        }

        internal static string Encrypt(string textToEncrypt)
        {
            return Encrypt(textToEncrypt, SECRET_KEY);
        }

        private static string Encrypt(string textToEncrypt, string key)
        {
            RijndaelManaged rijndaelCipher = new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 128,
                BlockSize = 128
            };

            byte[] pwdBytes = Encoding.UTF8.GetBytes(key);
            // Built exactly as in Decrypt; a change here must be mirrored there, or existing
            // ciphertext stops decrypting.
            byte[] keyBytes = new byte[16];
            int len = pwdBytes.Length;
            if (len > keyBytes.Length)
            {
                len = keyBytes.Length;
            }
            Array.Copy(pwdBytes, keyBytes, len);
            rijndaelCipher.Key = keyBytes;
            rijndaelCipher.IV = keyBytes;
            ICryptoTransform transform = rijndaelCipher.CreateEncryptor();
            byte[] plainText = Encoding.UTF8.GetBytes(textToEncrypt);
            // PKCS7 pads to the next multiple of 16 bytes, so 5 bytes of text give 16 bytes (24
            // Base64 characters) and 16 bytes give 32 (44 characters).
            return Convert.ToBase64String(transform.TransformFinalBlock(plainText, 0, plainText.Length));
        }
        internal static string Hash(string plainText)
        {
            using (var sha = new SHA512Managed())
            {
                byte[] textData = System.Text.Encoding.UTF8.GetBytes(plainText);
                // Extensions.MergeToString turns the 64-byte SHA-512 digest of the UTF-8 text into
                // the returned string.
                return Extensions.MergeToString(sha.ComputeHash(textData));
            }
        }
    }
}
