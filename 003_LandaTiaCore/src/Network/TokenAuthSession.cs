/*
 * Keeps a bearer token in a SecureString and writes it as an Authorization header onto an
 * IAuthSessionHttpTarget. The session owns the token: Dispose disposes it, including a
 * SecureString the caller passed in.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace LandaTia.Core.Network
{
    public interface IAuthSession : IDisposable
    {
        void Apply(IAuthSessionHttpTarget target, string tenantId);
    }

    public interface IAuthSessionHttpTarget
    {
        void AddAuthSessionHeader(string name, string value);
    }

    public class TokenAuthSession : IAuthSession
    {
        private readonly SecureString secureToken;

        public TokenAuthSession(string token)
        {
            secureToken = new SecureString();
            foreach (char c in token)
            {
                secureToken.AppendChar(c);
            }
        }

        public TokenAuthSession(SecureString token)
        {
            secureToken = token;
        }

        public SecureString Token
        {
            get { return secureToken; }
        }

        public void Apply(IAuthSessionHttpTarget target, string tenantId)
        {
            var buf = new StringBuilder();
            buf.Append("X-Bearer ");
            IntPtr str = Marshal.SecureStringToGlobalAllocUnicode(secureToken);
            try
            {
                for (int i = 0; i < secureToken.Length; i++)
                {
                    // The unmanaged copy is UTF-16, so character i is the 16-bit value at byte
                    // offset i * 2.
                    buf.Append((char)Marshal.ReadInt16(str, i * 2));
                }
            }
            finally
            {
                // Zeroes the unmanaged copy before freeing it, even if reading threw.
                Marshal.ZeroFreeGlobalAllocUnicode(str);
            }
            if (tenantId != null)
            {
                buf.Append(';').Append(tenantId);
            }
            // Example: token abc with tenant t1 gives X-Bearer abc;t1, and a null tenant leaves
            // off the semicolon part.
            target.AddAuthSessionHeader("Authorization", buf.ToString());
        }

        public void Dispose()
        {
            secureToken.Dispose();
        }
    }
}
