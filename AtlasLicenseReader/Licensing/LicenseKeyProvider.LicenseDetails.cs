/*
 * Checks a license blob against a key table built once from an embedded resource. On first use,
 * ValidateLicense reads the resource, decrypts it in CBC mode, and splits the plaintext into
 * LicenseEntry records held in the shared static KeyTable. Later calls reuse that table. The blob
 * is then split into a length-prefixed part and the remainder, and both go to
 * LicenseKeyProvider.VerifySignature together with the table.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Licensing
{
    partial class LicenseKeyProvider : LicenseProvider
    {
        internal partial class LicenseDetails
        {
            [MethodImpl(
  MethodImplOptions.NoInlining)
            ]
            internal static bool ValidateLicense(byte[] e)
            {
                // Any exception while building the table is swallowed. Because KeyTable is
                // assigned before its entries are read, a failure partway leaves a non-null table
                // with missing entries, and it is never rebuilt.
                try
                {
                    if (KeyTable == null)
                    {
                        BinaryReader n = new
                        BinaryReader(System.
                        Type.GetTypeFromHandle(ResourceLocator
                        .ResourceStrings.GetTypeHandle
                        (33554439)).Assembly.GetManifestResourceStream(CryptoFactory
                        .CryptoHelper.GetString(6700)));
                        n.BaseStream.Position = 0;
                        byte[] o = n.ReadBytes((int)n.BaseStream.
                        Length);
                        byte[] p = new byte[32];
                        byte[] q = new byte[16];
                        SymmetricAlgorithm algorithm = CryptoFactory.CryptoHelper.CreateSymmetricAlgorithm();
                        algorithm.Mode = CipherMode.CBC;
                        ICryptoTransform r = algorithm.CreateDecryptor(p, q);
                        MemoryStream s = new MemoryStream();
                        CryptoStream t = new CryptoStream(s, r, CryptoStreamMode.Write);
                        t.Write(o, 0, o.Length);
                        // FlushFinalBlock processes the last block and its padding, so s.ToArray
                        // returns the complete plaintext.
                        t.FlushFinalBlock();
                        byte[] u = s.ToArray();
                        s.Close();
                        t.Close();
                        n.Close();
                        KeyTable = new LicenseKeyTable(1024);
                        // v is the shared read offset, and each ReadBlock call advances it, so the
                        // entries must be read in this order.
                        int v = 0;
                        KeyTable.PrimaryEntry = new LicenseEntry(ReadBlock(ref v, u));
                        KeyTable.SecondaryEntry = new LicenseEntry(ReadBlock(ref v, u));
                        // The six extra entries are read only if at least two bytes remain. For
                        // example, with 100 bytes of plaintext, v must be below 99.
                        if (v < u.Length - 1)
                        {
                            KeyTable.ExtraEntry1 = new LicenseEntry(ReadBlock(ref v, u));
                            KeyTable.ExtraEntry2 = new LicenseEntry(ReadBlock(ref v, u));
                            KeyTable.ExtraEntry3 = new LicenseEntry(ReadBlock(ref v, u));
                            KeyTable.ExtraEntry4 = new LicenseEntry(ReadBlock(ref v, u));
                            KeyTable.ExtraEntry5 = new LicenseEntry(ReadBlock(ref v, u));
                            KeyTable.ExtraEntry6 = new LicenseEntry(ReadBlock(ref v, u));
                        }
                    }
                }
                catch (Exception)
                {
                }
                if (e == null)
                {
                    return false;
                }
                try
                {
                    MemoryStream u = new System.IO.MemoryStream(e);
                    BinaryReader v = new BinaryReader(u);
                    u.Position = 0;
                    // The blob holds an Int32 length N, then N bytes for w, then everything else
                    // for x. For a 100-byte blob with N = 64, x gets 100 - 4 - 64 = 32 bytes.
                    byte[] w = v.ReadBytes(v.ReadInt32());
                    byte[] x = v.ReadBytes((int)(u.Length - 4 - w.Length));
                    v.Close();
                    if (LicenseKeyProvider.VerifySignature(KeyTable, x, w))
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    // A blob that is too short or has a negative length throws inside the reader
                    // and ends up here.
                    return false;
                }
            }
        }
    }
}
