// Stand-in for CryptoAdapterNS, the maker's scenario encryption library and adapter to the
// encrypted-scenario licence checks. Plain stand-in that always refuses: no licence string matches, no
// file may run on the old-style licence, and no file counts as encrypted. No cipher is known here, so
// "decrypting" an .esce file copies its bytes unchanged.
using System;
using System.IO;

namespace CryptoAdapterNS
{
    public class CryptoAdapter
    {
        /// <summary>Writes the decrypted content of <paramref name="src"/> to <paramref name="dst"/>.</summary>
        public void decrypt(string src, string dst)
        {
            System.IO.File.Copy(src, dst, true);
        }

        public bool IsAllowedToExecute(string file, string formattedLicenseString)
        {
            return false;
        }

        public bool TryMatchLicenses(string formattedLicenseString, string licenseDescription)
        {
            return false;
        }

        public bool IsEncrypted(string fileName)
        {
            return false;
        }

        public MemoryStream decryptScenarioToMemoryStream(string fileName)
        {
            throw new InvalidOperationException("No decryption key is available for " + fileName);
        }
    }
}
