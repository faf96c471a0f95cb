using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Licensing
{
    internal partial class LicenseKeyProvider : LicenseProvider
    {
        /// <summary>
        /// Combines the temp folder with this assembly's name, the GetString(166) string and e, in
        /// the layout of format string GetString(140). The same e always gives the same path for a
        /// given user and assembly.
        /// </summary>
        internal static string BuildTempFilePath(string e)
        {
            return string.Format(
                CryptoFactory.CryptoHelper.GetString(140),
                (object)Path.GetTempPath(),
                (object)(typeof(LicenseKeyProvider).Assembly.GetName().Name
                    + CryptoFactory.CryptoHelper.GetString(166)
                    + e)
            );
        }

        internal static string EncryptToHex(string e)
        {
            // Null and empty both give an empty string without calling Encrypt.
            if (e == null || e.Length == 0)
            {
                return string.Empty;
            }
            // Encoding.Default depends on the runtime, and on .NET Framework on the system code
            // page, so non-ASCII text can encode differently on another machine.
            byte[] array = Encoding.Default.GetBytes(e);
            byte[] array2 = CryptoFactory.CryptoHelper.Encrypt(array);
            // BitConverter.ToString writes two uppercase hex digits per byte joined by '-', and
            // the GetString(200) string is then removed from the result.
            return BitConverter.ToString(array2).Replace(CryptoFactory.CryptoHelper.GetString(200), "");
        }

        internal static string GetLicenseDirectory(LicenseContext e)
        {
            string text = null;
            // In a design-time context the type resolution service gives the assembly's path. A
            // null context or a missing service falls back to the loaded assembly.
            if (e != null)
            {
                ITypeResolutionService typeResolutionService = (ITypeResolutionService)e.GetService(typeof(ITypeResolutionService));
                if (typeResolutionService != null)
                {
                    text = Path.GetDirectoryName(typeResolutionService.GetPathOfAssembly(typeof(LicenseKeyProvider).Assembly.GetName()));
                }
            }
            if (text != null)
            {
                return text;
            }
            text = typeof(LicenseKeyProvider).Assembly.CodeBase;
            // The GetString(206) prefix is stripped only when CodeBase starts with it. Otherwise
            // the module's full path on disk is used.
            if (text.StartsWith(CryptoFactory.CryptoHelper.GetString(206)))
            {
                text = text.Replace(CryptoFactory.CryptoHelper.GetString(206), "");
            }
            else
            {
                text = typeof(LicenseKeyProvider).Module.FullyQualifiedName;
            }
            return Path.GetDirectoryName(text);
        }

        /// <summary>
        /// This is four words of xorshift state. Only the first word depends on the seed and the
        /// others are fixed, so equal seeds give equal sequences. A negative seed is reinterpreted
        /// as uint, so -1 gives 4294967295.
        /// </summary>
        internal void SeedRng(int e)
        {
            keyWord0 = (uint)e;
            keyWord1 = 842502087u;
            keyWord2 = 3579807591u;
            keyWord3 = 273326509u;
        }

        internal int NextInt()
        {
            // One xorshift step (shifts 11, 8, 19). Every method below inlines this same step, so
            // all draws share one sequence.
            uint num = keyWord0 ^ (keyWord0 << 11);
            keyWord0 = keyWord1;
            keyWord1 = keyWord2;
            keyWord2 = keyWord3;
            keyWord3 = keyWord3 ^ (keyWord3 >> 19) ^ (num ^ (num >> 8));
            uint num2 = keyWord3 & 2147483647u;
            // Masking to 31 bits gives 0..2147483647. The top value is rejected and drawn again,
            // so the result is 0..int.MaxValue - 1 and a call may advance the state more than
            // once.
            if (num2 == 2147483647u)
            {
                return NextInt();
            }
            return (int)num2;
        }

        internal int NextIntUpTo(int e)
        {
            // A negative bound throws, and a bound of zero gives 0.
            if (e < 0)
            {
                throw new Exception(CryptoFactory.CryptoHelper.GetString(226) + e + CryptoFactory.CryptoHelper.GetString(252));
            }
            uint num = keyWord0 ^ (keyWord0 << 11);
            keyWord0 = keyWord1;
            keyWord1 = keyWord2;
            keyWord2 = keyWord3;
            int num2 = int.MaxValue & (int)(keyWord3 = keyWord3 ^ (keyWord3 >> 19) ^ (num ^ (num >> 8)));
            // 4.656612873077393E-10 is 1/2^31, so the result lies in [0, e). Example: num2 = 2^30
            // with e = 10 gives 0.5 × 10 = 5.
            return (int)(4.656612873077393E-10 * (double)num2 * (double)e);
        }

        internal int NextIntInRange(int e, int n)
        {
            // A result outside [e, n] is replaced by n on either side, so n can be returned
            // although NextIntRangeCore aims at [e, n).
            int num = NextIntRangeCore(e, n);
            if (num < e)
            {
                return n;
            }
            if (num > n)
            {
                return n;
            }
            return num;
        }

        private int NextIntRangeCore(int e, int n)
        {
            // e > n throws. e == n gives e, since the difference is 0.
            if (e > n)
            {
                throw new Exception(CryptoFactory.CryptoHelper.GetString(304));
            }
            uint num = keyWord0 ^ (keyWord0 << 11);
            keyWord0 = keyWord1;
            keyWord1 = keyWord2;
            keyWord2 = keyWord3;
            // n - e overflows int when the range is wider than int.MaxValue. Example: e =
            // int.MinValue and n = int.MaxValue give -1.
            int num2 = n - e;
            if (num2 < 0)
            {
                // For such a wide range all 32 bits are scaled by 1/2^32 and the difference is
                // taken in long, so the span reaches 4294967295.
                return e + (int)(2.3283064365386963E-10 * (double)(keyWord3 = keyWord3 ^ (keyWord3 >> 19) ^ (num ^ (num >> 8))) * (double)((long)n - (long)e));
            }
            // For a normal range, 31 bits are scaled by 1/2^31 into [0, n - e).
            return e + (int)(4.656612873077393E-10 * (double)(int.MaxValue & (int)(keyWord3 = keyWord3 ^ (keyWord3 >> 19) ^ (num ^ (num >> 8)))) * (double)num2);
        }

        internal double NextDouble()
        {
            uint num = keyWord0 ^ (keyWord0 << 11);
            keyWord0 = keyWord1;
            keyWord1 = keyWord2;
            keyWord2 = keyWord3;
            // 31 bits are scaled by 1/2^31, giving 0 up to (2^31 - 1)/2^31 and never 1.0.
            return 4.656612873077393E-10 * (double)(int.MaxValue & (int)
                (keyWord3 = keyWord3 ^ (keyWord3 >> 19) ^ (num ^ (num >> 8))));
        }

        internal void NextBytes(byte[] e)
        {
            // The state is copied to locals and written back only at the end. A null array throws
            // before the state changes.
            uint num = keyWord0;
            uint num2 = keyWord1;
            uint num3 = keyWord2;
            uint num4 = keyWord3;
            int num5 = 0;
            // The loop runs while at least four bytes remain, and each step fills four bytes, low
            // byte first.
            int num6 = e.Length - 3;
            uint num7;
            while (num5 < num6)
            {
                num7 = (num ^ (num << 11));
                num = num2;
                num2 = num3;
                num3 = num4;
                num4 = (num4 ^ (num4 >> 19) ^ (num7 ^ (num7 >> 8)));
                e[num5++] = (byte)num4;
                e[num5++] = (byte)(num4 >> 8);
                e[num5++] = (byte)(num4 >> 16);
                e[num5++] = (byte)(num4 >> 24);
            }
            // One more step fills the last 1 to 3 bytes, and its unused bytes are dropped.
            // Example: 10 bytes take three steps, the third filling two. An empty array takes no
            // step.
            if (num5 < e.Length)
            {
                num7 = (num ^ (num << 11));
                num = num2;
                num2 = num3;
                num3 = num4;
                num4 = (num4 ^ (num4 >> 19) ^ (num7 ^ (num7 >> 8)));
                e[num5++] = (byte)num4;
                if (num5 < e.Length)
                {
                    e[num5++] = (byte)(num4 >> 8);
                    if (num5 < e.Length)
                    {
                        e[num5++] = (byte)(num4 >> 16);
                        if (num5 < e.Length)
                        {
                            e[num5] = (byte)(num4 >> 24);
                        }
                    }
                }
            }
            keyWord0 = num;
            keyWord1 = num2;
            keyWord2 = num3;
            keyWord3 = num4;
        }

        internal uint NextUInt()
        {
            uint num = keyWord0 ^ (keyWord0 << 11);
            keyWord0 = keyWord1;
            keyWord1 = keyWord2;
            keyWord2 = keyWord3;
            // All 32 bits are returned. Unlike the int methods, nothing is masked or rejected.
            return keyWord3 = keyWord3 ^ (keyWord3 >> 19) ^ (num ^ (num >> 8));
        }

        internal int NextPositiveInt()
        {
            uint num = keyWord0 ^ (keyWord0 << 11);
            keyWord0 = keyWord1;
            keyWord1 = keyWord2;
            keyWord2 = keyWord3;
            // The range is 0..int.MaxValue inclusive. Unlike NextInt, the top value is not
            // rejected.
            return int.MaxValue & (int)(keyWord3 = keyWord3 ^ (keyWord3 >> 19) ^ (num ^ (num >> 8)));
        }

        /// <summary>
        /// Hands out the bits of one 32-bit draw, one per call, from bit 31 down to bit 0. A new
        /// word is drawn only after bit 0 (bitMask == 1) has been used. A clear bit gives true.
        /// </summary>
        internal bool NextBool()
        {
            if (bitMask == 1)
            {
                uint num = keyWord0 ^ (keyWord0 << 11);
                keyWord0 = keyWord1;
                keyWord1 = keyWord2;
                keyWord2 = keyWord3;
                keyWord4 = (keyWord3 = keyWord3 ^ (keyWord3 >> 19) ^ (num ^ (num >> 8)));
                bitMask = 2147483648u;
                return (keyWord4 & bitMask) == 0;
            }
            return (keyWord4 & (bitMask = bitMask >> 1)) == 0;
        }

        private static bool MatchBytesAt(byte[] e, byte[] n, int o, int p, int q)
        {
            // False when either range runs past its array. q = 0 gives true. Negative offsets are
            // not checked and throw.
            if (o + q > e.Length || p + q > n.Length)
            {
                return false;
            }
            for (int i = 0; i < q; i++)
            {
                if (e[o + i] != n[p + i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends a nonce, the fingerprint and o to p's HTTP address. Only a reply that decrypts
        /// with key e and IV n, passes ValidateLicense and echoes the nonce is accepted, and
        /// success starts a heartbeat. On failure r is set and, unless s is true, blocked or
        /// revoked handling runs, which can end the process.
        /// </summary>
        internal static bool TryValidateLocal(byte[] e, byte[] n, byte[] o, LicenseDetails p, LicenseDetails q, ref ResponseActions.LicenseStatus r, bool s)
        {
            try
            {
                byte[] array = new byte[8];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(array);
                }
                // The nonce also becomes the heartbeat's first argument.
                ulong fileSize = BitConverter.ToUInt64(array, 0);
                byte[] array2 = Encoding.Unicode.GetBytes(BuildFingerprint(true, true, true, true, true, true, true));
                string text = GetFingerprintOverride();
                // A non-empty override replaces the fingerprint, except when it equals the
                // GetString(370) string.
                if (text != null && text.Length > 0 && text != CryptoFactory.CryptoHelper.GetString(370))
                {
                    array2 = Encoding.Unicode.GetBytes(text);
                }
                byte[] bytes = BitConverter.GetBytes(o.Length);
                // Request layout: byte 0 = 0, bytes 1-8 the nonce, byte 9 the fingerprint length,
                // bytes 10-13 the length of o, then the fingerprint and o. Example: a 20-byte
                // fingerprint and a 5-byte o give 39 bytes.
                byte[] array3 = new byte[14 + array2.Length + o.Length];
                array3[0] = 0;
                Array.Copy(array, 0, array3, 1, 8);
                // Convert.ToByte throws for a fingerprint over 255 bytes (over 127 UTF-16 chars),
                // and the catch turns that into Blocked.
                array3[9] = Convert.ToByte(array2.Length);
                Array.Copy(bytes, 0, array3, 10, 4);
                Array.Copy(array2, 0, array3, 14, array2.Length);
                Array.Copy(o, 0, array3, 14 + array2.Length, o.Length);
                HttpTransport transport = new HttpTransport(p.HttpAddress);
                byte[] array4 = transport.Send(array3);
                // A first reply byte of 1 means revoked. The test itself requires a non-empty
                // reply, so it can come before the empty check.
                if (array4 != null && array4.Length > 0 && array4[0] == 1)
                {
                    r = ResponseActions.LicenseStatus.Revoked;
                    if (!s)
                    {
                        HandleRevokedLicense(q);
                    }
                    return false;
                }
                if (array4 == null || array4.Length == 0)
                {
                    r = ResponseActions.LicenseStatus.Blocked;
                    if (!s)
                    {
                        HandleBlockedLicense(q);
                    }
                    return false;
                }
                byte[] src = new byte[0];
                SymmetricAlgorithm symmetricAlgorithm = CryptoFactory.CryptoHelper.CreateSymmetricAlgorithm();
                symmetricAlgorithm.Mode = CipherMode.CBC;
                // A wrong key, a wrong IV or bad padding throws here, and the catch reports it as
                // Blocked.
                ICryptoTransform transform = symmetricAlgorithm.CreateDecryptor(e, n);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                cryptoStream.Write(array4, 0, array4.Length);
                cryptoStream.FlushFinalBlock();
                src = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();
                if (LicenseDetails.ValidateLicense(src))
                {
                    MemoryStream input = new MemoryStream(src);
                    BinaryReader binaryReader = new BinaryReader(input);
                    input.Position = 0L;
                    // Plaintext layout: an Int32 length L, then L bytes, then the payload in the
                    // remaining bytes.
                    byte[] e2 = binaryReader.ReadBytes(binaryReader.ReadInt32());
                    byte[] e3 = binaryReader.ReadBytes((int)(input.Length - 4L - e2.Length));
                    binaryReader.Close();
                    // Payload layout: byte 0 must be 0 (else Revoked), bytes 1-8 must echo this
                    // call's nonce (else Blocked), bytes 9-24 hold a Guid, 25-28 an Int32 and
                    // 29-32 the heartbeat interval in seconds. A payload shorter than 33 bytes
                    // throws and becomes Blocked.
                    if (e3.Length > 0 && e3[0] == 0)
                    {
                        // The echo ties the reply to this request, so an earlier reply fails.
                        if (MatchBytesAt(array, e3, 0, 1, 8))
                        {
                            byte[] array5 = new byte[16];
                            Array.Copy(e3, 9, array5, 0, 16);
                            Guid publicId = new Guid(array5);
                            int selectedFileSize = BitConverter.ToInt32(e3, 25);
                            int num = BitConverter.ToInt32(e3, 29);
                            if (LicenseHeartbeat.Instance != null)
                            {
                                // Only one heartbeat runs; the old one is stopped before its
                                // instance is replaced.
                                LicenseHeartbeat.Instance.StopHeartbeat();
                            }
                            LicenseHeartbeat.Instance = new LicenseHeartbeat(fileSize, array2, publicId, selectedFileSize, p.HttpAddress, num, q);
                            // The interval is converted from seconds to milliseconds for both due
                            // time and period. Example: 60 gives a first tick after 60000 ms and
                            // one every 60000 ms after that.
                            LicenseHeartbeat.Instance.HeartbeatTimer = new System.Threading.Timer(LicenseHeartbeat.Instance.CheckHeartbeat, null, num * 1000, num * 1000);
                            return true;
                        }
                        r = ResponseActions.LicenseStatus.Blocked;
                        if (!s)
                        {
                            HandleBlockedLicense(q);
                        }
                        return false;
                    }
                    r = ResponseActions.LicenseStatus.Revoked;
                    if (!s)
                    {
                        HandleRevokedLicense(q);
                    }
                    return false;
                }
                r = ResponseActions.LicenseStatus.Blocked;
                if (!s)
                {
                    HandleBlockedLicense(q);
                }
                return false;
            }
            catch (Exception)
            {
                // Any exception, including network and decryption errors, counts as Blocked.
                r = ResponseActions.LicenseStatus.Blocked;
                if (!s)
                {
                    HandleBlockedLicense(q);
                }
                return false;
            }
        }

        /// <summary>
        /// The blocked message shows only if enabled. With TerminateOnFailure, the main window is
        /// disabled before the message so the app can't be used while it shows. The process then
        /// ends with exit code 1, whether or not a message was shown.
        /// </summary>
        private static void HandleBlockedLicense(LicenseDetails e)
        {
            if (e.ShowBlockedMessage)
            {
                string message = e.BlockedMessage;
                if (e.TerminateOnFailure)
                {
                    if (RestartEnabled)
                    {
                        // The due time is LicenseStatus, then the timer fires every 30000 ms. It
                        // is set only when a message is shown and the process is to end.
                        ExpiryWatcher.RestartTimer = new System.Threading.Timer(new ExpiryWatcher().OnRestartTimer, null, LicenseStatus, 30000);
                    }
                    try
                    {
                        // A failure here is ignored, so the message and the termination still
                        // happen.
                        EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
                    }
                    catch
                    {
                    }
                }
                ShowMessage(message);
            }
            if (e.TerminateOnFailure)
            {
                try
                {
                    TerminateProcess(GetCurrentProcess(), 1);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Follows the same steps as HandleBlockedLicense, using the revoked message and flag.
        /// </summary>
        private static void HandleRevokedLicense(LicenseDetails e)
        {
            if (e.ShowRevokedMessage)
            {
                string message = e.RevokedMessage;
                if (e.TerminateOnFailure)
                {
                    if (RestartEnabled)
                    {
                        ExpiryWatcher.RestartTimer = new System.Threading.Timer(new ExpiryWatcher().OnRestartTimer, null, LicenseStatus, 30000);
                    }
                    try
                    {
                        EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
                    }
                    catch
                    {
                    }
                }
                ShowMessage(message);
            }
            if (e.TerminateOnFailure)
            {
                try
                {
                    TerminateProcess(GetCurrentProcess(), 1);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Exceptions are swallowed so a failing final heartbeat can't disturb process exit.
        /// </summary>
        private static void OnProcessExit(object e, EventArgs n)
        {
            try
            {
                RemoteSession.SendHeartbeatToAll(true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the same handshake as TryValidateLocal over NetTcp to o's service address. The
        /// request carries the machine name instead of o's bytes, and the reply is used without
        /// decryption. On success t receives the new session's id; otherwise t stays "".
        /// </summary>
        internal static bool TryValidateRemote(byte[] e, byte[] n, LicenseDetails o, LicenseDetails p, ref ResponseActions.LicenseStatus q, bool r, bool s, out string t, SecurityMode u, NetworkCredential v)
        {
            t = "";
            try
            {
                // ProcessExit is hooked only on the first call, so the exit heartbeat is sent
                // once.
                if (!IsActivated)
                {
                    IsActivated = true;
                    AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnProcessExit);
                }
                byte[] array = new byte[8];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(array);
                }
                ulong fileSize = BitConverter.ToUInt64(array, 0);
                byte[] array2 = Encoding.Unicode.GetBytes(BuildFingerprint(true, true, true, true, true, true, true));
                string text = GetFingerprintOverride();
                if (text != null && text.Length > 0 && text != CryptoFactory.CryptoHelper.GetString(370))
                {
                    array2 = Encoding.Unicode.GetBytes(text);
                }
                byte[] bytes = Encoding.Unicode.GetBytes(Environment.MachineName);
                // Request layout: byte 0 = 0, bytes 1-8 the nonce, byte 9 the fingerprint length,
                // the fingerprint, one byte of machine-name length, then the machine name in
                // UTF-16. Example: a 20-byte fingerprint and an 8-char name give 47 bytes.
                byte[] array3 = new byte[11 + array2.Length + bytes.Length];
                array3[0] = 0;
                Array.Copy(array, 0, array3, 1, 8);
                array3[9] = Convert.ToByte(array2.Length);
                Array.Copy(array2, 0, array3, 10, array2.Length);
                array3[10 + array2.Length] = Convert.ToByte(bytes.Length);
                Array.Copy(bytes, 0, array3, 11 + array2.Length, bytes.Length);
                EndpointAddress endpointAddress = new EndpointAddress(new Uri(o.ServiceAddress));
                NetTcpBinding netTcpBinding = new NetTcpBinding(u);
                netTcpBinding.MaxConnections = 4500;
                ChannelFactory<ILicenseService> channelFactory = new ChannelFactory<ILicenseService>(netTcpBinding, endpointAddress);
                // Windows credentials are set only when given; otherwise the binding's defaults
                // apply.
                if (v != null)
                {
                    channelFactory.Credentials.Windows.ClientCredential = v;
                }
                ILicenseService licenseService = channelFactory.CreateChannel();
                byte[] array4 = licenseService.Validate(array3);
                if (array4 != null && array4.Length > 0 && array4[0] == 1)
                {
                    q = ResponseActions.LicenseStatus.Revoked;
                    if (!r)
                    {
                        HandleRevokedLicense(p);
                    }
                    return false;
                }
                if (array4 == null || array4.Length == 0)
                {
                    q = ResponseActions.LicenseStatus.Blocked;
                    if (!r)
                    {
                        HandleBlockedLicense(p);
                    }
                    return false;
                }
                // The reply is used as received, without TryValidateLocal's decryption step.
                byte[] array5 = array4;
                if (LicenseDetails.ValidateLicense(array5))
                {
                    MemoryStream input = new MemoryStream(array5);
                    BinaryReader binaryReader = new BinaryReader(input);
                    input.Position = 0L;
                    byte[] e2 = binaryReader.ReadBytes(binaryReader.ReadInt32());
                    byte[] array6 = binaryReader.ReadBytes((int)(input.Length - 4 - e2.Length));
                    binaryReader.Close();
                    if (array6.Length > 0 && array6[0] == 0)
                    {
                        if (MatchBytesAt(array, array6, 0, 1, 8))
                        {
                            byte[] array7 = new byte[16];
                            Array.Copy(array6, 9, array7, 0, 16);
                            Guid publicId = new Guid(array7);
                            int selectedFileSize = BitConverter.ToInt32(array6, 25);
                            int num = BitConverter.ToInt32(array6, 29);
                            // With s, every registered session is stopped first. Without it, the
                            // new session joins the existing ones.
                            if (s)
                            {
                                RemoteSession.StopAll();
                            }
                            // The session takes over the channel and its factory, which are not
                            // closed here.
                            RemoteSession session = new RemoteSession(fileSize, array2, publicId, selectedFileSize, o.ServiceAddress, num, p, licenseService, channelFactory);
                            session.Address = o.ServiceAddress;
                            // The session gets its own binding with the same security mode and
                            // connection limit.
                            session.TcpBinding = new NetTcpBinding(u);
                            session.TcpBinding.MaxConnections = 4500;
                            session.credential = v;
                            RemoteSession.RegisterSession(session.SessionId, session);
                            // The interval is in seconds, as in TryValidateLocal.
                            session.PollTimer = new System.Threading.Timer(session.SendHeartbeat, null, num * 1000, num * 1000);
                            t = session.SessionId;
                            return true;
                        }
                        q = ResponseActions.LicenseStatus.Blocked;
                        if (!r)
                        {
                            HandleBlockedLicense(p);
                        }
                        return false;
                    }
                    q = ResponseActions.LicenseStatus.Revoked;
                    if (!r)
                    {
                        HandleRevokedLicense(p);
                    }
                    return false;
                }
                q = ResponseActions.LicenseStatus.Blocked;
                if (!r)
                {
                    HandleBlockedLicense(p);
                }
                return false;
            }
            catch (Exception)
            {
                q = ResponseActions.LicenseStatus.Blocked;
                if (!r)
                {
                    HandleBlockedLicense(p);
                }
                return false;
            }
        }

        private static void OnBackgroundWork(object e, DoWorkEventArgs n)
        {
            RefreshLicense(true);
        }

        /// <summary>
        /// IsTrial acts as a run-once guard: with e false, only the first call does any work, while
        /// e true always runs. The flag is set before the work, so a failure does not make later
        /// calls retry.
        /// </summary>
        internal static void RefreshLicense(bool e)
        {
            if (IsTrial && !e)
            {
                return;
            }
            IsTrial = true;
            string text = "";
            bool flag = false;
            LicenseRecord record = null;
            try
            {
                text = GenerateLicenseKey(false);
                // The registry, search locations and file are read in turn into the same record,
                // each with the key from GenerateLicenseKey.
                ReadRegistryLicense(ref record, null, text);
                LoadLicenseFromLocations(ref record, typeof(LicenseKeyProvider), text);
                LoadLicenseFile(ref record, null, text);
                // Only an unforced refresh reuses a stored identity, which must split on '\\' into
                // at least three parts. Fewer parts, or bad Base64 in the client name, throw into
                // the empty catch and leave flag false, so the values are rebuilt.
                if (!e && record != null && record.Identity != null && record.Identity.Length > 0)
                {
                    string[] array = record.Identity.Split(new char[]
                    {
                        '\\'
                    }, StringSplitOptions.RemoveEmptyEntries);
                    ActivationKey = array[0].Trim();
                    ProductId = array[1].Trim();
                    ProductVersion = array[2].Trim();
                    ClientName = Encoding.Unicode.GetString(Convert.FromBase64String(record.EncodedClientName));
                    flag = true;
                }
            }
            catch { }
            // A matching seed value forces a rebuild even when a stored identity was read.
            if (ComputeSeedValue() == SeedValue)
            {
                flag = false;
            }
            if (!flag)
            {
                ActivationKey = BuildActivationKey(true, true, true, true, true, true, false);
                ProductId = BuildProductId(true, true, true, true, true, true, false);
                ProductVersion = BuildFingerprint(true, true, true, true, true, true, false);
                // ClientName takes the first non-empty of MachineId, ExpiryText and
                // RegistrationKey. If all are empty, it keeps its current value.
                if (MachineId != null && MachineId.Length > 0)
                {
                    ClientName = MachineId;
                }
                else if (ExpiryText != null && ExpiryText.Length > 0)
                {
                    ClientName = ExpiryText;
                }
                else if (RegistrationKey != null && RegistrationKey.Length > 0)
                {
                    ClientName = RegistrationKey;
                }
                if (record == null)
                {
                    record = new LicenseRecord();
                }
                // The rebuilt values are saved so the next unforced call reads them.
                record.Identity = ActivationKey + CryptoFactory.CryptoHelper.GetString(424) + ProductId + CryptoFactory.CryptoHelper.GetString(424) + ProductVersion;
                record.EncodedClientName = Convert.ToBase64String(Encoding.Unicode.GetBytes(ClientName));
                SaveLicense(ref record, typeof(LicenseKeyProvider), false, text);
            }
            bool flag2 = false;
            try
            {
                // Monitor.Enter with the ref flag releases the lock only if it was taken.
                Monitor.Enter(LockObject, ref flag2);
                // Starts the 500 ms poll and the Refreshed subscription once, and only after an
                // unforced call read a stored identity.
                if (!e && flag && !IsExpired)
                {
                    IsExpired = true;
                    PollingWatcher.WatchTimer = new System.Threading.Timer(PollingWatcher.OnTick, null, 500, 500);
                    HostRuntime.LicenseStateTracker.Refreshed += new HostRuntime.LicenseStateTracker.RefreshHandler(UnhookRefresh);
                }
            }
            finally
            {
                if (flag2)
                {
                    Monitor.Exit(LockObject);
                }
            }
        }

        private static void UnhookRefresh()
        {
            // Runs once; later Refreshed events return at once.
            if (IsRevoked)
            {
                return;
            }
            IsRevoked = true;
            try
            {
                // A new delegate for the same static method equals the one added, so this removes
                // the subscription.
                HostRuntime.LicenseStateTracker.Refreshed -= new HostRuntime.LicenseStateTracker.RefreshHandler(UnhookRefresh);
            }
            catch
            {
            }
        }

        private static void CheckClockRollback(object e, System.Timers.ElapsedEventArgs n)
        {
            // File times count 100 ns units, so 10000000 is one second. The process ends with exit
            // code 1 when the current time is within one second of the last check, in either
            // direction.
            if (Math.Abs(DateTime.Now.ToFileTimeUtc() - lastCheckTime.ToFileTimeUtc()) < 10000000)
            {
                TerminateProcess(GetCurrentProcess(), 1);
            }
            lastCheckTime = DateTime.Now;
        }
    }
}
