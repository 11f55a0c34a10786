/*
 * Encrypts text with AES under a key derived on each call, and puts the random IV in front of the
 * ciphertext before Base64. Decrypt reverses this and gives the input back when it cannot.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Data
{
    // Reversible encryption of the employees' personal dates (AES, key from the TIMETRACK_CRYPTOR_KEY setting).
    public static class CryptorEngine
    {
        /// <summary>
        /// SHA-256 gives 32 bytes, so the key is AES-256, and it is recomputed from the setting on
        /// every use.
        /// </summary>
        private static byte[] Key => SHA256.HashData(Encoding.UTF8.GetBytes(Environment.GetEnvironmentVariable("TIMETRACK_CRYPTOR_KEY") ?? "time.track"));

        public static string Encrypt(string text)
        {
            using Aes aes = Aes.Create();
            aes.Key = Key;
            using var output = new MemoryStream();
            // The 16-byte IV goes first because Decrypt reads it back from exactly that position.
            output.Write(aes.IV);
            using (var stream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                // A null text is encrypted as the empty string.
                stream.Write(Encoding.UTF8.GetBytes(text ?? ""));
            }
            return Convert.ToBase64String(output.ToArray());
        }

        // The plain text, or the value itself when it is not a text this class encrypted.
        public static string Decrypt(string text)
        {
            try
            {
                byte[] data = Convert.FromBase64String(text);
                using Aes aes = Aes.Create();
                aes.Key = Key;
                // Data shorter than 16 bytes makes AsSpan throw an ArgumentException, which the
                // filter below catches.
                aes.IV = data.AsSpan(0, 16).ToArray();
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException || ex is ArgumentNullException)
            {
                // This covers input that is not Base64, has a wrong key or padding, or is null, in
                // which case null is returned.
                return text;
            }
        }
    }
}
