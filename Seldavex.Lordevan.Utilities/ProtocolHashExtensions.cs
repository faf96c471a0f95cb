/*
 * Appends and checks a 20-byte SHA-1 digest at the end of a byte message. AsHashed hashes the
 * payload followed by a fixed ASCII suffix and appends the digest. A receiver splits a message
 * with ProtocolBytes and HashBytes, then passes both parts to IsHashed, which recomputes the
 * digest and compares it with the received one.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Seldavex.Lordevan.Utilities {
    public static class ProtocolHashExtensions {
        private static readonly SHA1CryptoServiceProvider Sha1CryptoServiceProvider = new SHA1CryptoServiceProvider();
        private static readonly byte[] SignatureBytes = Encoding.ASCII.GetBytes("SIGNATURE_KEY_PLACEHOLDER");

        public static byte[] ProtocolBytes(this byte[] bytes) {
            // Assumes the message ends in the 20-byte digest, so a 100-byte message yields its
            // first 80 bytes; a message shorter than 20 bytes gives a negative array size and
            // throws.
            var protocolBytes = new byte[bytes.Length - 20];
            Buffer.BlockCopy(bytes, 0, protocolBytes, 0, protocolBytes.Length);
            return protocolBytes;
        }

        public static byte[] HashBytes(this byte[] bytes) {
            var hashBytes = new byte[20];
            Buffer.BlockCopy(bytes, bytes.Length - hashBytes.Length, hashBytes, 0, hashBytes.Length);
            return hashBytes;
        }

        public static byte[] AsHashed(this byte[] protocolBytes) {
            var hashBytes = CreateHash(protocolBytes);
            var result = new byte[protocolBytes.Length + hashBytes.Length];

            Buffer.BlockCopy(protocolBytes, 0, result, 0, protocolBytes.Length);
            Buffer.BlockCopy(hashBytes, 0, result, protocolBytes.Length, hashBytes.Length);

            return result;
        }

        public static bool IsHashed(this byte[] protocolBytes, byte[] hash) {
            var protocolHash = CreateHash(protocolBytes);

            return (hash != null) && hash.SequenceEqual(protocolHash);
        }

        private static byte[] CreateHash(byte[] protocolBytes) {
            var bytesToHash = new byte[protocolBytes.Length + SignatureBytes.Length];

            Buffer.BlockCopy(protocolBytes, 0, bytesToHash, 0, protocolBytes.Length);
            Buffer.BlockCopy(SignatureBytes, 0, bytesToHash, protocolBytes.Length, SignatureBytes.Length);

            return Sha1CryptoServiceProvider.ComputeHash(bytesToHash);
        }
    }
}
