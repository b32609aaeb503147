using System;
using System.Security.Cryptography;
using System.Text;

namespace Welvera.Utils
{
    /// <summary>
    /// A stable key of this device for the server: a hash of the machine, the user and the system.
    /// </summary>
    public static class DeviceFingerPrint
    {
        public static string Value()
        {
            string source = Environment.MachineName + "|" + Environment.UserName + "|" + Environment.OSVersion + "|" + Environment.ProcessorCount;
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(source))).Replace("-", "");
            }
        }
    }
}
