// Stand-in for the copy-protection runtime's crypto helper. The runtime keeps the protected code's
// strings in an encrypted table; this stand-in decodes none of them (a lookup by id yields no text),
// and it hashes, encrypts and creates no cipher, so no licence key can be made or read through it.
using System.ComponentModel;
using System.Security.Cryptography;

namespace CryptoFactory
{
    public static class CryptoHelper
    {
        /// <summary>
        /// Yields no text: the encrypted string table is not decoded here.
        /// </summary>
        public static string GetString(int id)
        {
            return null;
        }

        public static byte[] TransformBytes(byte[] data)
        {
            throw new LicenseException(typeof(CryptoHelper));
        }

        public static SymmetricAlgorithm CreateSymmetricAlgorithm()
        {
            throw new LicenseException(typeof(CryptoHelper));
        }

        public static byte[] Encrypt(byte[] data)
        {
            throw new LicenseException(typeof(CryptoHelper));
        }
    }
}
