/*
 * Encrypts and decrypts strings with Windows DPAPI, carrying text as UTF-8 and ciphertext as
 * Base64, and returns null when a CryptographicException occurs.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WinSpotMonitor
{
    public class DataProtection
    {
        private static byte[] s_aditionalEntropy = { 0, 0, 0, 0, 0 };

        public static string Protect(string data)
        {
            try
            {
                // LocalMachine scope ties the result to this computer rather than to the user, and
                // Unprotect succeeds only with the same scope and the same entropy bytes.
                var vector = ProtectedData.Protect(Encoding.UTF8.GetBytes(data), s_aditionalEntropy,
                                                   DataProtectionScope.LocalMachine);
                return Convert.ToBase64String(vector);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        public static string Unprotect(string data)
        {
            try
            {
                var vector = ProtectedData.Unprotect(Convert.FromBase64String(data), s_aditionalEntropy,
                                                   DataProtectionScope.LocalMachine);
                return Encoding.UTF8.GetString(vector);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
