using System;
using System.IO;
using System.Security.Cryptography;

namespace Welvera.Utils
{
    public static class MD5Checksum
    {
        /// <summary>
        /// The MD5 of the file's bytes as lowercase hex, or null when there is no such file.
        /// </summary>
        public static string getMD5Checksum(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
            }
        }
    }
}
