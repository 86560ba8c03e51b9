using System;
using System.Security.Cryptography;
using System.Text;
using CoreLibrary;

namespace CoreLibraryUi
{
    /// <summary>
    /// This machine's identity: a stable id of the machine and user, and the user's name.
    /// </summary>
    public class CommonSystem : ISystemCalls
    {
        /// <summary>
        /// SHA-256 of machine name, user name and salt joined by "|". The first 16 bytes become 32
        /// uppercase hex characters. Changing the machine or user name changes the id.
        /// </summary>
        public string GetUniqueId(string salt = "")
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + GetCurrentUser() + "|" + salt));
                return BitConverter.ToString(hash, 0, 16).Replace("-", "");
            }
        }

        public string GetCurrentUser()
        {
            return Environment.UserName;
        }
    }
}
