using System;
using System.Security.Cryptography;
using System.Text;

namespace FH2Common
{
    /// <summary>
    /// The game keeps a profile's password protected for the current user by the system's data
    /// protection, hex encoded.
    /// </summary>
    public static class Crypt
    {
        /// <summary>
        /// Throws on text that is not hex or that this user's data protection did not protect.
        /// </summary>
        public static string Decrypt(string hexEncrypted)
        {
            byte[] encrypted = new byte[hexEncrypted.Length / 2];
            for(int i = 0; i < encrypted.Length; i++)
                encrypted[i] = Convert.ToByte(hexEncrypted.Substring(i * 2, 2), 16);

            byte[] plain = ProtectedData.Unprotect(encrypted, null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plain).TrimEnd('\0');
        }
    }
}
