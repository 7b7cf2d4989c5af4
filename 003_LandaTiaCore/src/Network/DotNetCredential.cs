/*
 * Extends NetworkCredential with an optional MFA token; HasMfaToken is false for a null or empty
 * token.
 */
using System;
using System.Net;
using System.Security;

namespace LandaTia.Core.Network
{
    public class DotNetCredential : NetworkCredential
    {
        public DotNetCredential()
        {
        }

        public DotNetCredential(string username, string password)
            : base(username, password)
        {
        }

        public DotNetCredential(string username, SecureString password)
            : base(username, password)
        {
        }

        public DotNetCredential(string username, string password, string domain)
            : base(username, password, domain)
        {
        }

        public DotNetCredential(string username, SecureString password, string domain)
            : base(username, password, domain)
        {
        }

        public string MfaToken { get; set; }
        public bool HasMfaToken { get { return !String.IsNullOrEmpty(MfaToken); } }

        /// <summary>
        /// Copies the user name and password from the base lookup onto this instance and returns
        /// it, so the result keeps its MfaToken and its DotNetCredential type.
        /// </summary>
        public DotNetCredential GetCredential(Uri uri, string authType)
        {
            NetworkCredential cred = base.GetCredential(uri, authType);
            UserName = cred.UserName;
            Password = cred.Password;

            return this;
        }
        /// <summary>
        /// Works like the Uri overload, but looks up by host, port and authentication type.
        /// </summary>
        public DotNetCredential GetCredential(string host, int port, string authenticationType)
        {
            NetworkCredential cred = base.GetCredential(host, port, authenticationType);
            UserName = cred.UserName;
            Password = cred.Password;

            return this;
        }
    }
}
