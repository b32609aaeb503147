using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Welvera.Utils
{
    /// <summary>
    /// The cipher of the preferences file: AES-256-CBC with a key derived (PBKDF2) from the
    /// program's passphrase. Each value gets a random IV, stored in front of the cipher text, and the
    /// whole is written as base64.
    /// </summary>
    public static class EncryptUtils
    {
        private const string passphrase = "Welvera preferences";
        private static readonly byte[] salt = Encoding.UTF8.GetBytes("Welvera.data.xml");
        private static readonly byte[] key = new Rfc2898DeriveBytes(passphrase, salt, 10000).GetBytes(32);

        public static string Encrypt(string s)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(s);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// Throws on text that Encrypt did not make (bad base64, wrong padding).
        /// </summary>
        public static string Decrypt(string s)
        {
            byte[] data = Convert.FromBase64String(s);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
