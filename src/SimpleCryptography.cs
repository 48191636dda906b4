/*
 * Encrypt and Decrypt undo each other: both get their AES instance from CreateAes, which derives
 * the same key and IV from the constant phrase and salt on every call. As a result, text encrypted
 * in one run decrypts in a later one, and the cipher text travels as Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TelbeTia
{
    /// <summary>
    /// Encrypt and Decrypt keep the saved password unreadable in the credential table; GetSwcSha1
    /// gives the SHA-1 hash that the login sends instead of the password.
    /// </summary>
    public class SimpleCryptography
    {
        private const string KeyPhrase = "TelbeTia credential store";
        private static readonly byte[] KeySalt = Encoding.UTF8.GetBytes("TelbeTia.SimpleCryptography");

        public string Encrypt(string plainText)
        {
            using (Aes aes = CreateAes())
            using (var output = new MemoryStream())
            {
                // The CryptoStream must be disposed before output.ToArray, because disposing it
                // writes the final padded block; reading output inside this block would lose it.
                using (var stream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(plainText);
                    stream.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Input must be Base64 produced by Encrypt; other text makes FromBase64String throw
        /// FormatException, and bad padding fails in the CryptoStream.
        /// </summary>
        public string Decrypt(string cipherText)
        {
            using (Aes aes = CreateAes())
            using (var input = new MemoryStream(Convert.FromBase64String(cipherText)))
            using (var stream = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The SHA-1 hash of the text's UTF-8 bytes, as lower-case hex.
        /// </summary>
        public string GetSwcSha1(string text)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
                // Two hex digits per byte, so SHA-1's 20 bytes become 40 characters.
                var hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            // Successive GetBytes calls continue one derived stream, so the key is bytes 0 to 31
            // and the IV bytes 32 to 47; swapping the calls or changing the count of 1000 would
            // leave saved passwords undecryptable.
            using (var derived = new Rfc2898DeriveBytes(KeyPhrase, KeySalt, 1000))
            {
                aes.Key = derived.GetBytes(32);
                aes.IV = derived.GetBytes(16);
            }
            return aes;
        }
    }
}
