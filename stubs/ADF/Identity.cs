// Stand-in for the imported library's Identity class: it encrypts a Windows identity for
// this machine so that a web application's configuration can hold it.
using System;
using System.Security.Cryptography;
using System.Text;

namespace ESRI.ArcGIS.ADF
{
    public class Identity
    {
        private string name;
        private string password;
        private string domain;

        public Identity(string name, string password, string domain)
        {
            this.name = name;
            this.password = password;
            this.domain = domain;
        }

        /// <summary>
        /// The identity as "domain\name;password" (or "name;password" with no domain), encrypted
        /// for this machine and given as Base64 text.
        /// </summary>
        public override string ToString()
        {
            string user = string.IsNullOrEmpty(domain) ? name : domain + "\\" + name;
            byte[] plain = Encoding.UTF8.GetBytes(user + ";" + password);
            byte[] encrypted = ProtectedData.Protect(plain, null, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(encrypted);
        }
    }
}
