// Stand-in for CryptoAdapterNS, the adapter to the encrypted-scenario licence checks: plain stand-in
// that always refuses. No licence string matches, no file may run on the old-style licence, and no
// file is encrypted, so there is nothing to decrypt.
using System;
using System.IO;

namespace CryptoAdapterNS
{
    public class CryptoAdapter
    {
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
