using System;
using System.Configuration;
using System.DirectoryServices;

namespace Torlato.nTools
{
    /// <summary>
    /// Finds an Active Directory user by account name under one LDAP path and keeps the user's
    /// attributes.
    /// </summary>
    public class LDAP : IDisposable
    {
        private DirectoryEntry root;
        public string uid, name, email, title, fax, tel, mobile, ipPhone, department;

        /// <summary>
        /// A path that names no server, such as LDAP://DC=asia,..., is bound to the domain's server:
        /// Mono would take the DN for a host name, so the host and port come from the appSettings
        /// System.DirectoryServices.DefaultLdapHost and DefaultLdapPort.
        /// </summary>
        public LDAP(string path)
        {
            string host = ConfigurationManager.AppSettings["System.DirectoryServices.DefaultLdapHost"];
            if (host != null && path.StartsWith("LDAP://DC=", StringComparison.OrdinalIgnoreCase))
                path = "LDAP://" + host + ":" + ConfigurationManager.AppSettings["System.DirectoryServices.DefaultLdapPort"] + "/" + path.Substring(7);
            root = new DirectoryEntry(path);
        }

        /// <summary>
        /// The domain is already part of the path, so only the account name is searched for.
        /// </summary>
        public bool findUser(string uid, string domain)
        {
            using (DirectorySearcher ds = new DirectorySearcher(root, "(sAMAccountName=" + uid + ")"))
            {
                SearchResult r = ds.FindOne();
                if (r == null) return false;
                this.uid = read(r, "sAMAccountName");
                name = read(r, "displayName");
                email = read(r, "mail");
                title = read(r, "title");
                fax = read(r, "facsimileTelephoneNumber");
                tel = read(r, "telephoneNumber");
                mobile = read(r, "mobile");
                ipPhone = read(r, "ipPhone");
                department = read(r, "department");
                return true;
            }
        }

        // An attribute the user lacks reads as "".
        private static string read(SearchResult r, string attr)
        {
            return r.Properties.Contains(attr) ? r.Properties[attr][0].ToString() : "";
        }

        public void Dispose()
        {
            root.Dispose();
        }
    }
}
