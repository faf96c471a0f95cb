// Stands in for the pieces of the copy-protection runtime that the other LicenseKeyProvider pieces
// call and none defines. The protection stays in force: the main check grants no licence, no
// signature or server answer is accepted, no hardware id, fingerprint or key is made, and no stored
// licence record is read or written. Members that answer a check refuse; the others throw.
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Windows.Forms;

namespace Licensing
{
    internal partial class LicenseKeyProvider : LicenseProvider
    {
        internal static bool RestartEnabled;
        private uint bitMask = 1;

        /// <summary>
        /// The main licence check. It refuses: no licence is granted here. Returning null rather
        /// than throwing lets GetLicense clear its pending flag, so the next request is checked
        /// again instead of receiving a provisional licence.
        /// </summary>
        internal License oNyo9cYaC0(LicenseContext context, Type type, object instance, bool allowExceptions, bool e, bool n, bool o, string p, string q, object r, bool s, bool t, bool u)
        {
            return null;
        }

        private static LicenseException Refused()
        {
            return new LicenseException(typeof(LicenseKeyProvider));
        }

        internal static void CheckLicenseStringAttr(string e, bool n, bool o, bool p, bool q, bool r, bool s) => throw Refused();

        internal static string GetFirstHardwareId() => throw Refused();

        internal static string GetSecondHardwareId() => throw Refused();

        internal static string GetThirdHardwareId() => throw Refused();

        internal static string GetFourthHardwareId() => throw Refused();

        internal static string GetFifthHardwareId() => throw Refused();

        internal static string GetSixthHardwareId() => throw Refused();

        internal static string GetAlternateHardwareId() => throw Refused();

        internal static string BuildAlternateFingerprint(bool e, bool n, bool o, bool p, bool q, bool r, bool s) => throw Refused();

        internal static string BuildFallbackFingerprint(bool e, bool n, bool o, bool p, bool q, bool r, bool s) => throw Refused();

        internal static string BuildActivationKey(bool e, bool n, bool o, bool p, bool q, bool r, bool s) => throw Refused();

        internal static string BuildProductId(bool e, bool n, bool o, bool p, bool q, bool r, bool s) => throw Refused();

        internal static bool IsAcceptedThirdSegment(string e) => false;

        internal static bool IsAcceptedFifthSegment(string e) => false;

        internal static string GetMasterKey() => throw Refused();

        internal static string GetFingerprintOverride() => throw Refused();

        internal static int ComputeSeedValue() => throw Refused();

        internal static string ReadLicenseText(string folder, string fileName) => throw Refused();

        internal static byte[] ReadFileBytes(string path) => throw Refused();

        internal static uint ComputeChecksum(string data, string folder, string fileName) => throw Refused();

        /// <summary>
        /// No signature is accepted: the key table it would be checked against is not decoded here.
        /// </summary>
        internal static bool VerifySignature(LicenseKeyTable table, byte[] data, byte[] signature) => false;

        internal static void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }

        internal partial class LicenseDetails
        {
            internal static LicenseKeyTable KeyTable;
            internal string Key;
            internal int Tolerance;
            internal bool UseSegment1;
            internal bool UseSegment2;
            internal bool UseSegment3;
            internal bool UseSegment4;
            internal bool UseSegment5;
            internal bool UseSegment6;
            internal string HttpAddress;
            internal string ServiceAddress;
            internal bool ShowBlockedMessage;
            internal string BlockedMessage;
            internal bool ShowRevokedMessage;
            internal string RevokedMessage;
            internal bool TerminateOnFailure;
            internal bool nemXEdap5I;
            internal string hGIXS7dR7j;
            internal bool mAHXijCTE7;
            internal bool VaOXo5V1oT;

            internal static byte[] ReadBlock(ref int position, byte[] data) => throw Refused();
        }

        internal class LicenseKeyTable
        {
            internal int KeySize;
            internal LicenseEntry PrimaryEntry;
            internal LicenseEntry SecondaryEntry;
            internal LicenseEntry ExtraEntry1;
            internal LicenseEntry ExtraEntry2;
            internal LicenseEntry ExtraEntry3;
            internal LicenseEntry ExtraEntry4;
            internal LicenseEntry ExtraEntry5;
            internal LicenseEntry ExtraEntry6;

            internal LicenseKeyTable(int keySize)
            {
                KeySize = keySize;
            }
        }

        internal class LicenseEntry
        {
            internal byte[] Data;

            internal LicenseEntry(byte[] data)
            {
                Data = data;
            }
        }

        /// <summary>
        /// The stored licence (trial and install) record. It is encrypted and is neither decoded nor
        /// written here.
        /// </summary>
        internal class LicenseRecord
        {
            internal int Revision;
            internal string Identity;
            internal string EncodedClientName;

            internal void Decrypt(string text, byte[] key, byte[] iv) => throw Refused();

            internal string Encrypt(byte[] key, byte[] iv) => throw Refused();
        }

        /// <summary>
        /// The provisional licence that GetLicense hands a re-entrant or background-checked request.
        /// It grants nothing here: constructing it refuses, so such a request is refused too.
        /// </summary>
        internal class ValidatedLicense : License
        {
            internal ValidatedLicense(LicenseKeyProvider provider, string key)
            {
                throw Refused();
            }

            public override string LicenseKey => throw Refused();

            public override void Dispose()
            {
            }
        }

        /// <summary>
        /// The licence server over HTTP. It is not reached from here: every request gets no answer,
        /// which the callers treat as blocked.
        /// </summary>
        internal class HttpTransport
        {
            internal HttpTransport(string url)
            {
            }

            internal byte[] Send(byte[] request) => null;
        }

        [ServiceContract]
        internal interface ILicenseService
        {
            [OperationContract]
            byte[] Validate(byte[] request);
        }

        /// <summary>
        /// Armed only once a stored licence record has been read, which never happens here.
        /// </summary>
        private static class PollingWatcher
        {
            internal static System.Threading.Timer WatchTimer;

            internal static void OnTick(object state)
            {
            }
        }

        /// <summary>
        /// Where the stored licence record lives. The runtime keeps these in its hidden strings;
        /// none is decoded here.
        /// </summary>
        internal static class StorageLocations
        {
            internal static string RegistryPath;
            internal static string AlternateRegistryPath;
            internal static string DataFolder;
        }

        internal partial class LicenseHeartbeat
        {
            internal static LicenseKeyProvider.LicenseHeartbeat Instance;
            internal System.Threading.Timer HeartbeatTimer;
            private ulong productId;
            private byte[] payload;
            private Guid clientId;
            private int maxSilenceSeconds;
            private string serverUrl;
            private int timeoutSeconds;
            private LicenseKeyProvider.LicenseDetails options;
            private DateTime lastResponseTime;
        }
    }
}
