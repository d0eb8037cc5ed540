/*
 * Computes the machine id on first use and caches it in a static field for the life of the
 * process.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PRITENOUtils
{
    /// <summary>A stable id of this machine and user, sent with licence checks.</summary>
    public static class FingerPrint
    {
        private static string _value;

        public static string Value()
        {
            if (_value == null)
            {
                // The id changes if the machine is renamed or if the user, domain, processor count
                // or OS platform differs.
                var source = string.Join("|", Environment.MachineName, Environment.UserDomainName, Environment.UserName,
                    Environment.ProcessorCount, Environment.OSVersion.Platform);
                using (var sha = SHA256.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                    // Only the first 16 of the 32 hash bytes are kept, which gives 32 uppercase
                    // hex characters.
                    _value = string.Concat(hash.Take(16).Select(b => b.ToString("X2")));
                }
            }

            return _value;
        }
    }
}
