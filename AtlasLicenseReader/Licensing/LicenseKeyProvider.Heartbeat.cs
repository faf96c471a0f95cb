/*
 * Keeps a running license alive with periodic heartbeats and shuts the process down when they stop
 * getting valid answers. LicenseHeartbeat polls one HTTP endpoint through CheckHeartbeat.
 * RemoteSession objects poll WCF services through SendHeartbeat and are held in one shared
 * dictionary under a lock. Both build the same request (a type byte, product id, random nonce,
 * client GUID and payload) and refresh their last-answer time only when the reply echoes that
 * nonce. When the silence exceeds maxSilenceSeconds, each records a status with
 * HostRuntime.LicenseStateTracker, stops its own timer and calls HandleExpiry, which may show a
 * message, disable the main window and end the process with exit code 1; ExpiryChecker does the
 * same for an attempt limit.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Schema;
using System.IO;
using CLRDate = System.DateTime;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Reflection;
using System.Reflection.Emit;
using System.Web.Services;
using System.Management;
using System.Windows.Forms;

namespace Licensing
{
    internal partial class LicenseKeyProvider : System.ComponentModel.LicenseProvider
    {
        internal partial class LicenseHeartbeat
        {
            /// <summary>
            /// Runs the shutdown sequence for a failed check. With ShowBlockedMessage and
            /// TerminateOnFailure both set, it first arms ExpiryWatcher's restart timer (when
            /// RestartEnabled) and disables the main window, so the window takes no input while the
            /// message is up. It then shows BlockedMessage. If neither flag is set, the method does
            /// nothing.
            /// </summary>
            internal static void HandleExpiry(LicenseKeyProvider.LicenseDetails details)
            {
                if (details.ShowBlockedMessage)
                {
                    string message = details.BlockedMessage;
                    if (details.TerminateOnFailure)
                    {
                        if (LicenseKeyProvider.RestartEnabled)
                        {
                            // The timer's callback terminates the process, giving a second path to
                            // exit. Its first tick waits for the due time read from
                            // LicenseKeyProvider.LicenseStatus, and OnRestartTimer disposes the
                            // timer then, so the 30000 ms period never repeats. A new
                            // ExpiryWatcher is created only to supply the callback; the timer
                            // field is static, so a later call replaces the reference.
                            LicenseKeyProvider.ExpiryWatcher.RestartTimer = new System.Threading.Timer(new System.Threading.TimerCallback(new LicenseKeyProvider.ExpiryWatcher().OnRestartTimer), (object)null, LicenseKeyProvider.LicenseStatus, 30000);
                        }

                        try
                        {
                            // Any exception here is swallowed so the message and termination steps
                            // still run.
                            LicenseKeyProvider.EnableWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, false);
                        }
                        catch { }
                    }

                    // The message appears only when ShowBlockedMessage is set. The step below depends on
                    // TerminateOnFailure alone and runs whether or not a message was shown.
                    LicenseKeyProvider.ShowMessage(message);
                }

                if (details.TerminateOnFailure)
                {
                    try
                    {
                        // Exit code 1 is passed for the current process; an exception from the
                        // call is ignored.
                        LicenseKeyProvider.TerminateProcess(LicenseKeyProvider.GetCurrentProcess(), 1);
                    }
                    catch { }
                }
            }

            /// <summary>
            /// Stores the request inputs. lastResponseTime starts at construction, so the first
            /// expiry can come no sooner than maxSilenceSeconds after the object is made, even if
            /// no reply ever arrives.
            /// </summary>
            public LicenseHeartbeat(ulong productId, byte[] payload,
                Guid clientId, int maxSilenceSeconds, string serverUrl,
                int timeoutSeconds, LicenseDetails options)
            {
                this.productId = productId;
                this.payload = payload;
                this.clientId = clientId;
                this.maxSilenceSeconds = maxSilenceSeconds;
                this.serverUrl = serverUrl;
                this.timeoutSeconds = timeoutSeconds;
                this.options = options;
                lastResponseTime = DateTime.Now;
            }

            public void StopHeartbeat()
            {
                if (HeartbeatTimer != null)
                {
                    try
                    {
                        // Setting both due time and period to Infinite stops further callbacks
                        // before Dispose. A failure during teardown is ignored, but HeartbeatTimer
                        // may then stay set.
                        HeartbeatTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                        HeartbeatTimer.Dispose();
                        HeartbeatTimer = null;
                    }
                    catch { }
                }

                // The static Instance is cleared whether or not a timer existed.
                LicenseKeyProvider.LicenseHeartbeat.Instance = (LicenseKeyProvider.LicenseHeartbeat)null;
            }

            /// <summary>
            /// Timer callback. Each tick does one of two things: it declares expiry when more than
            /// maxSilenceSeconds have passed since the last accepted reply, or else it sends one
            /// request and checks the answer. Example: with maxSilenceSeconds 300, a tick 300.5 s
            /// after the last reply expires, while one at exactly 300 s still sends. Replies only
            /// refresh the time, so a single missed reply costs nothing; only a run of failures
            /// longer than the limit does.
            /// </summary>
            internal void CheckHeartbeat(object state)
            {
                if ((DateTime.Now - lastResponseTime).TotalSeconds > maxSilenceSeconds)
                {
                    // Records status value 13 with the tracker. When WYtLKPiq6f is false, it goes
                    // through eovfKCXhKl or dN1f7hbXNQ, chosen by the result of o6Ffp4sGBx;
                    // otherwise it is set directly on MveLgCCMJE.
                    if (!HostRuntime.LicenseStateTracker.c0dLSsCP8U().WYtLKPiq6f)
                    {
                        if (HostRuntime.LicenseStateTracker.c0dLSsCP8U().o6Ffp4sGBx() == TamperDetection.TamperSource.HDD)
                        {
                            HostRuntime.LicenseStateTracker.c0dLSsCP8U().eovfKCXhKl((ResponseActions.LicenseStatus)13);
                        }

                        if (HostRuntime.LicenseStateTracker.c0dLSsCP8U().o6Ffp4sGBx() == TamperDetection.TamperSource.ExternalAssembly)
                        {
                            HostRuntime.LicenseStateTracker.c0dLSsCP8U().dN1f7hbXNQ((ResponseActions.LicenseStatus)13);
                        }
                    }
                    else
                    {
                        HostRuntime.LicenseStateTracker.c0dLSsCP8U().MveLgCCMJE = (ResponseActions.LicenseStatus)13;
                    }

                    // The timer is stopped before HandleExpiry, which can end the process, so no
                    // later tick repeats the expiry while it runs.
                    StopHeartbeat();

                    HostRuntime.LicenseStateTracker.NT8LlCOPE0();
                    HandleExpiry(options);
                }
                else
                {
                    try
                    {
                        // BitConverter gives 8 bytes for the ulong in machine byte order. Together
                        // with the 8-byte nonce and the 16-byte GUID, this fills the 33-byte
                        // header.
                        byte[] productBytes = BitConverter.GetBytes(productId);
                        RandomNumberGenerator random = RandomNumberGenerator.Create();
                        byte[] nonce = new byte[8];
                        random.GetBytes(nonce);

                        // Layout: byte 0 is the request type, bytes 1–8 the product id, 9–16 the
                        // nonce, 17–32 the client GUID, and 33 onward the payload. A 10-byte
                        // payload gives a 43-byte request; an empty payload gives 33.
                        byte[] request = new byte[33 + payload.Length];

                        request[0] = 0x01; System.Array.Copy((System.Array)productBytes, 0, (System.Array)request, 1, productBytes.Length);
                        System.Array.Copy((System.Array)nonce, 0, (System.Array)request, 9, nonce.Length);
                        System.Array.Copy((System.Array)clientId.ToByteArray(), 0, (System.Array)request, 17, clientId.ToByteArray().Length);
                        System.Array.Copy((System.Array)payload, 0, (System.Array)request, 33, payload.Length);

                        // A new transport is built on every tick. Exceptions from sending or
                        // decrypting fall into the empty catch and leave lastResponseTime
                        // unchanged, so the silence keeps growing.
                        LicenseKeyProvider.HttpTransport transport = new LicenseKeyProvider.HttpTransport(serverUrl);

                        byte[] response = transport.Send(request);

                        // Null replies and replies shorter than 8 bytes are ignored without error.
                        if (response != null && response.Length >= 8)
                        {
                            byte[] decrypted = new byte[0];

                            // The reply is decrypted in CBC mode with the shared KeyMaterial and
                            // InitVector. A decryption failure throws and is treated as no reply.
                            SymmetricAlgorithm algorithm = CryptoFactory.CryptoHelper.CreateSymmetricAlgorithm();

                            algorithm.Mode = CipherMode.CBC;

                            ICryptoTransform decryptor = algorithm.CreateDecryptor(LicenseKeyProvider.KeyMaterial, LicenseKeyProvider.InitVector);


                            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write);

                            cryptoStream.Write(response, 0, response.Length);
                            // FlushFinalBlock processes the last block before the memory stream is
                            // read; reading earlier would miss it.
                            cryptoStream.FlushFinalBlock();

                            decrypted = memoryStream.ToArray();

                            memoryStream.Close();
                            cryptoStream.Close();

                            // A reply counts only if it decrypts to exactly 8 bytes matching the
                            // nonce sent on this tick, so a recorded earlier reply does not
                            // refresh the timestamp.
                            if (decrypted != null && decrypted.Length == 8 && LicenseKeyProvider.MatchBytesAt(decrypted, nonce, 0, 0, decrypted.Length))
                            {
                                lastResponseTime = DateTime.Now;
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// One WCF heartbeat connection, driven through the static SendHeartbeatToAll and
        /// SendHeartbeatTo. Each instance keeps its own channel, reopened after failures, and its
        /// own lastAckTime.
        /// </summary>
        internal class RemoteSession
        {
            /// <summary>
            /// Registry of sessions, created by the static constructor. The locking methods use
            /// this dictionary object itself as the monitor.
            /// </summary>
            private static Dictionary<string, RemoteSession> Sessions;
            private ulong productId;
            private byte[] payload;
            private int maxSilenceSeconds;
            private string endpointUrl;
            /// <summary>
            /// Time of the last reply that passed the signature, nonce and client checks; it starts
            /// at construction.
            /// </summary>
            private DateTime lastAckTime;
            private Guid clientId;
            private int timeoutSeconds;
            /// <summary>
            /// Null after CloseChannel has run or when opening failed; SendHeartbeat reopens it on
            /// its next call.
            /// </summary>
            private ILicenseService channel;
            private LicenseKeyProvider.LicenseDetails options;
            private System.ServiceModel.ChannelFactory<ILicenseService> channelFactory;
            /// <summary>
            /// TcpBinding, credential and Address are used only when the stored factory fails to
            /// create a channel, to build a replacement factory.
            /// </summary>
            internal NetTcpBinding TcpBinding;
            internal NetworkCredential credential;
            internal string Address;
            /// <summary>
            /// A new GUID string per session, passed to the tracker on expiry. It is separate from
            /// the key the session is registered under.
            /// </summary>
            internal string SessionId;
            internal System.Threading.Timer PollTimer;
            /// <summary>
            /// True while OpenChannel runs, so a concurrent SendHeartbeat returns early instead of
            /// using a half-built channel.
            /// </summary>
            private bool isConnecting;

            private static void NotifyExpired(LicenseKeyProvider.LicenseDetails details)
            {
                LicenseKeyProvider.LicenseHeartbeat.HandleExpiry(details);
            }

            /// <summary>
            /// Stops every session's timer but leaves the entries and channels in place; CloseAll
            /// is the method that closes and removes them.
            /// </summary>
            internal static void StopAll()
            {
                bool lockTaken = false;
                Dictionary<string, RemoteSession> sessions = default;
                try
                {
                    // Monitor.Enter with lockTaken lets the finally block release the lock only if
                    // it was actually acquired.
                    System.Threading.Monitor.Enter(sessions = Sessions, ref lockTaken);

                    foreach (KeyValuePair<string, RemoteSession> entry in Sessions)
                    {
                        entry.Value.StopPolling();
                    }
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(sessions);
                }
            }

            /// <summary>
            /// Stops one session's timer; an unknown key is ignored.
            /// </summary>
            internal static void StopSession(string sessionKey)
            {
                bool lockTaken = false;
                Dictionary<string, RemoteSession> sessions = default;
                try
                {
                    System.Threading.Monitor.Enter(sessions = Sessions, ref lockTaken);

                    if (Sessions.ContainsKey(sessionKey))
                    {
                        Sessions[sessionKey].StopPolling();
                    }
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(sessions);
                }
            }

            internal static int GetSessionCount()
            {
                return Sessions.Count;
            }

            /// <summary>
            /// Closes every channel and then empties the registry. Timers are left running.
            /// </summary>
            internal static void CloseAll()
            {
                bool lockTaken = false;
                Dictionary<string, RemoteSession> sessions = default;
                try
                {
                    System.Threading.Monitor.Enter(sessions = Sessions, ref lockTaken);

                    foreach (KeyValuePair<string, RemoteSession> entry in Sessions)
                    {
                        entry.Value.CloseChannel();
                    }

                    Sessions.Clear();
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(sessions);
                }
            }

            /// <summary>
            /// Closes and unregisters one session; an unknown key does nothing.
            /// </summary>
            internal static void CloseSession(string sessionKey)
            {
                bool lockTaken = false;
                Dictionary<string, RemoteSession> sessions = default;
                try
                {
                    System.Threading.Monitor.Enter(sessions = Sessions, ref lockTaken);

                    if (Sessions.ContainsKey(sessionKey))
                    {
                        Sessions[sessionKey].CloseChannel();
                        Sessions.Remove(sessionKey);
                    }
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(sessions);
                }
            }

            /// <summary>
            /// Empties the registry without closing channels or stopping timers.
            /// </summary>
            internal static void ClearSessions()
            {
                bool lockTaken = false;
                Dictionary<string, RemoteSession> sessions = default;
                try
                {
                    System.Threading.Monitor.Enter(sessions = Sessions, ref lockTaken);

                    Sessions.Clear();
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(sessions);
                }
            }

            /// <summary>
            /// Dictionary.Add throws ArgumentException for a key that is already present, so each
            /// key can be registered once until it is removed.
            /// </summary>
            internal static void RegisterSession(string sessionKey, RemoteSession session)
            {
                Sessions.Add(sessionKey, session);
            }

            /// <summary>
            /// Each session gets a fresh SessionId. lastAckTime starts now, so expiry can come no
            /// earlier than maxSilenceSeconds later.
            /// </summary>
            public RemoteSession(ulong productId, byte[] payload,
                Guid clientId, int maxSilenceSeconds, string endpointUrl,
                int timeoutSeconds, LicenseKeyProvider.LicenseDetails options, ILicenseService channel,
                System.ServiceModel.ChannelFactory<ILicenseService> channelFactory)
            {
                SessionId = System.Guid.NewGuid().ToString();
                this.productId = productId;
                this.payload = payload;
                this.clientId = clientId;
                this.maxSilenceSeconds = maxSilenceSeconds;
                this.endpointUrl = endpointUrl;
                this.timeoutSeconds = timeoutSeconds;
                this.options = options;
                this.channel = channel;
                lastAckTime = DateTime.Now;
                this.channelFactory = channelFactory;
            }

            /// <summary>
            /// Same timer teardown as StopHeartbeat, but the registry entry is left alone.
            /// </summary>
            public void StopPolling()
            {
                if (PollTimer != null)
                {
                    try
                    {
                        PollTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                        PollTimer.Dispose();
                        PollTimer = null;
                    }
                    catch { }
                }
            }

            /// <summary>
            /// Closes a healthy channel gracefully and aborts a faulted one, since Close on a
            /// faulted WCF channel throws. If Close fails, Abort is tried. All exceptions are
            /// swallowed, and channel ends null on every path, so the next SendHeartbeat opens a
            /// new one.
            /// </summary>
            internal void CloseChannel()
            {
                System.ServiceModel.Channels.IChannel communicationChannel = null;

                try
                {
                    try
                    {
                        try
                        {
                            if (channel != null)
                            {
                                communicationChannel = (System.ServiceModel.Channels.IChannel)channel;

                                if (communicationChannel.State != System.ServiceModel.CommunicationState.Faulted)
                                {
                                    communicationChannel.Close();
                                }
                                else
                                {
                                    communicationChannel.Abort();
                                }
                            }
                        }
                        catch
                        {
                            if (communicationChannel != null)
                            {
                                communicationChannel.Abort();
                            }
                        }
                        finally
                        {
                            channel = null;
                        }
                    }
                    catch { }
                }
                finally
                {
                    channel = null;
                }
            }

            /// <summary>
            /// Tries the current factory first. If that fails, it builds a new factory from
            /// TcpBinding and Address, applies credential as the Windows client credential when
            /// present, and keeps the new factory for later calls. If both attempts fail, channel
            /// is left as it was and no exception escapes.
            /// </summary>
            internal void OpenChannel()
            {
                isConnecting = true;

                try
                {
                    channel = channelFactory.CreateChannel();
                }
                catch
                {
                    try
                    {
                        System.ServiceModel.ChannelFactory<ILicenseService> newFactory = new ChannelFactory<ILicenseService>(TcpBinding, new EndpointAddress(new Uri(Address)));

                        if (credential != null)
                        {
                            newFactory.Credentials.Windows.ClientCredential = credential;
                        }

                        channelFactory = newFactory;
                        channel = channelFactory.CreateChannel();
                    }
                    catch { }
                }

                isConnecting = false;
            }

            /// <summary>
            /// Sends to every session in turn while holding the lock, so StopSession, CloseAll and
            /// the other locking methods wait until every network call in the loop has finished.
            /// The state argument is passed through and selects the request type.
            /// </summary>
            internal static void SendHeartbeatToAll(object state)
            {
                bool lockTaken = false;
                Dictionary<string, RemoteSession> sessions = default;
                try
                {
                    System.Threading.Monitor.Enter(sessions = Sessions, ref lockTaken);

                    foreach (KeyValuePair<string, RemoteSession> entry in Sessions)
                    {
                        entry.Value.SendHeartbeat(state);
                    }
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(sessions);
                }
            }

            /// <summary>
            /// Same for one key; an unknown key is ignored.
            /// </summary>
            internal static void SendHeartbeatTo(object state, string sessionKey)
            {
                bool lockTaken = false;
                Dictionary<string, RemoteSession> sessions = default;
                try
                {
                    System.Threading.Monitor.Enter(sessions = Sessions, ref lockTaken);

                    if (Sessions.ContainsKey(sessionKey))
                    {
                        Sessions[sessionKey].SendHeartbeat(state);
                    }
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(sessions);
                }
            }

            /// <summary>
            /// Sends one request over the channel, then checks the silence. The check runs even
            /// when the channel could not be opened or the call failed, so an unreachable server
            /// leads to expiry once maxSilenceSeconds pass. Only the isConnecting early return
            /// skips it.
            /// </summary>
            internal void SendHeartbeat(object state)
            {
                if (isConnecting)
                {
                    return;
                }

                if (channel == null)
                {
                    OpenChannel();
                }

                if (channel != null)
                {
                    try
                    {
                        byte[] productBytes = BitConverter.GetBytes(productId);
                        RandomNumberGenerator random = RandomNumberGenerator.Create();
                        byte[] nonce = new byte[8];
                        random.GetBytes(nonce);

                        byte[] request = new byte[33 + payload.Length];

                        // A boxed true selects request type 0x02; anything else, including null,
                        // selects 0x01. The rest of the layout matches CheckHeartbeat.
                        if (state is bool && (bool)state)
                        {
                            request[0] = 0x02;
                        }
                        else
                        {
                            request[0] = 0x01;
                        }

                        System.Array.Copy((System.Array)productBytes, 0, (System.Array)request, 1, productBytes.Length);
                        System.Array.Copy((System.Array)nonce, 0, (System.Array)request, 9, nonce.Length);
                        System.Array.Copy((System.Array)clientId.ToByteArray(), 0, (System.Array)request, 17, clientId.ToByteArray().Length);
                        System.Array.Copy((System.Array)payload, 0, (System.Array)request, 33, payload.Length);

                        // Unlike the HTTP path, the reply is not decrypted; it is passed to
                        // ValidateLicense before parsing.
                        byte[] response = channel.Validate(request);

                        if (response != null && response.Length >= 8)
                        {
                            byte[] signedResponse = response;

                            if (LicenseKeyProvider.LicenseDetails.ValidateLicense(signedResponse))
                            {
                                System.IO.MemoryStream responseStream = new System.IO.MemoryStream(signedResponse);

                                System.IO.BinaryReader reader = new System.IO.BinaryReader(responseStream, Encoding.ASCII);

                                responseStream.Position = 0;

                                // The reply is an Int32 length (little-endian, as BinaryReader
                                // reads it), that many signature bytes, then the body. Example: a
                                // 156-byte reply with length 128 gives a 128-byte signature and a
                                // 156 − 4 − 128 = 24-byte body.
                                byte[] signature = reader.ReadBytes(reader.ReadInt32());

                                byte[] body = reader.ReadBytes((int)(responseStream.Length - 4 - signature.Length));
                                reader.Close();

                                // The body must start with this request's 8-byte nonce, followed
                                // at offset 8 by the 16-byte client GUID. A reply for another
                                // client or for an earlier request leaves lastAckTime unchanged.
                                if (LicenseKeyProvider.MatchBytesAt(nonce, body, 0, 0, 8) &&
                                    LicenseKeyProvider.MatchBytesAt(clientId.ToByteArray(), body, 0, 8, 16))
                                {
                                    lastAckTime = System.DateTime.Now;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Any failure in the exchange recycles the channel so the next call starts
                        // with a fresh one; lastAckTime is not touched.
                        try
                        {
                            CloseChannel();
                        }
                        catch { }

                        try
                        {
                            OpenChannel();
                        }
                        catch { }
                    }
                }

                // Same strict test as CheckHeartbeat: with maxSilenceSeconds 60, 61 s without an
                // accepted reply expires the session, while 60 s does not.
                if ((System.DateTime.Now - lastAckTime).TotalSeconds > maxSilenceSeconds)
                {
                    if (!HostRuntime.LicenseStateTracker.c0dLSsCP8U().WYtLKPiq6f)
                    {
                        if (HostRuntime.LicenseStateTracker.c0dLSsCP8U().o6Ffp4sGBx() == TamperDetection.TamperSource.HDD)
                        {
                            HostRuntime.LicenseStateTracker.c0dLSsCP8U().eovfKCXhKl((ResponseActions.LicenseStatus)13);
                        }

                        if (HostRuntime.LicenseStateTracker.c0dLSsCP8U().o6Ffp4sGBx() == TamperDetection.TamperSource.ExternalAssembly)
                        {
                            HostRuntime.LicenseStateTracker.c0dLSsCP8U().dN1f7hbXNQ((ResponseActions.LicenseStatus)13);
                        }
                    }
                    else
                    {
                        HostRuntime.LicenseStateTracker.c0dLSsCP8U().MveLgCCMJE = (ResponseActions.LicenseStatus)13;
                    }

                    // Only this session's timer is stopped and its SessionId passed to DKRL9COUbe;
                    // the session stays in the registry. NotifyExpired then runs the shared
                    // HandleExpiry.
                    StopPolling();
                    HostRuntime.LicenseStateTracker.DKRL9COUbe(SessionId);
                    HostRuntime.LicenseStateTracker.NT8LlCOPE0();
                    NotifyExpired(options);
                }
            }

            /// <summary>
            /// Creates the registry before any static method can use it.
            /// </summary>
            static RemoteSession()
            {
                Sessions = new Dictionary<string, RemoteSession>();
            }
        }

        /// <summary>
        /// Counter pair shared by reference with a checker. MaxAttempts is the limit and
        /// AttemptCount the number of checks counted so far.
        /// </summary>
        private class AttemptCounters
        {
            internal int MaxAttempts;
            internal int AttemptCount;
        }

        /// <summary>
        /// One-shot check fired by CheckTimer. It counts an attempt and, once the limit applies,
        /// records a status and runs the same message and termination steps as HandleExpiry, with
        /// its own option flags.
        /// </summary>
        private class ExpiryChecker
        {
            private bool hasCounted;
            private LicenseKeyProvider.LicenseDetails options;
            private System.Reflection.Assembly assembly;
            internal static LicenseKeyProvider.ExpiryChecker Instance;
            internal System.Threading.Timer CheckTimer;
            internal LicenseKeyProvider.AttemptCounters Attempts;

            public ExpiryChecker(LicenseKeyProvider.LicenseDetails options, System.Reflection.Assembly assembly)
            {
                this.assembly = assembly;
                this.options = options;
            }

            /// <summary>
            /// Disposes the timer if one is set and clears the static Instance; the CheckTimer
            /// field keeps its reference.
            /// </summary>
            public void StopChecks()
            {
                if (CheckTimer != null)
                {
                    CheckTimer.Dispose();
                }

                Instance = (LicenseKeyProvider.ExpiryChecker)null;
            }

            internal void OnCheckTimer(object state)
            {
                try
                {
                    // Disposing first makes the check one-shot; an exception from this step is
                    // ignored.
                    CheckTimer.Dispose();
                }
                catch { }

                // hasCounted keeps repeated calls on the same instance from counting more than
                // once.
                if (!hasCounted)
                {
                    Attempts.AttemptCount++;
                    hasCounted = true;
                }

                // Any exception inside this block is swallowed, so a failing step silently skips
                // the steps after it.
                try
                {
                    // With mAHXijCTE7 set, the limit applies once AttemptCount reaches
                    // MaxAttempts: a MaxAttempts of 3 fires on the third counted attempt but not
                    // the second. Without it, any positive count fires, so the first counted
                    // attempt fires when counting starts at zero.
                    if ((options.mAHXijCTE7 && Attempts.MaxAttempts <= Attempts.AttemptCount) ||
                        (!options.mAHXijCTE7 && Attempts.AttemptCount > 0))
                    {
                        // Status 12 or 3 is recorded depending on VaOXo5V1oT. The tracker's value
                        // from W9jfscFcmi is then passed on through eovfKCXhKl or dN1f7hbXNQ,
                        // chosen by o6Ffp4sGBx.
                        if (options != null && options.VaOXo5V1oT)
                        {
                            HostRuntime.LicenseStateTracker.c0dLSsCP8U().KUnfUbKA2e((ResponseActions.LicenseStatus)12);
                        }
                        else
                        {
                            HostRuntime.LicenseStateTracker.c0dLSsCP8U().KUnfUbKA2e((ResponseActions.LicenseStatus)3);
                        }

                        if (HostRuntime.LicenseStateTracker.c0dLSsCP8U().o6Ffp4sGBx() == TamperDetection.TamperSource.HDD)
                        {
                            HostRuntime.LicenseStateTracker.c0dLSsCP8U().eovfKCXhKl(HostRuntime.LicenseStateTracker.c0dLSsCP8U().W9jfscFcmi());
                        }

                        if (HostRuntime.LicenseStateTracker.c0dLSsCP8U().o6Ffp4sGBx() == TamperDetection.TamperSource.ExternalAssembly)
                        {
                            HostRuntime.LicenseStateTracker.c0dLSsCP8U().dN1f7hbXNQ(HostRuntime.LicenseStateTracker.c0dLSsCP8U().W9jfscFcmi());
                        }

                        // The message and window disabling depend on nemXEdap5I. The step after
                        // depends on TerminateOnFailure alone.
                        if (options.nemXEdap5I)
                        {
                            if (options.TerminateOnFailure)
                            {
                                if (LicenseKeyProvider.RestartEnabled)
                                {
                                    // Same delayed-termination timer as in HandleExpiry.
                                    LicenseKeyProvider.ExpiryWatcher.RestartTimer = new System.Threading.Timer(new System.Threading.TimerCallback(new LicenseKeyProvider.ExpiryWatcher().OnRestartTimer), (object)null, LicenseKeyProvider.LicenseStatus, 30000);
                                }

                                try
                                {
                                    LicenseKeyProvider.EnableWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, false);
                                }
                                catch { }
                            }

                            // The text shown here is hGIXS7dR7j, not BlockedMessage.
                            string message = options.hGIXS7dR7j;

                            LicenseKeyProvider.ShowMessage(message);
                        }

                        if (options.TerminateOnFailure)
                        {
                            try
                            {
                                LicenseKeyProvider.TerminateProcess(LicenseKeyProvider.GetCurrentProcess(), 1);
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Holds the single static timer that ends the process after a delay; HandleExpiry and
        /// OnCheckTimer replace it each time they arm it.
        /// </summary>
        private class ExpiryWatcher
        {
            internal static System.Threading.Timer RestartTimer;

            /// <summary>
            /// Disposes the timer on its first tick so the period never fires again, then ends the
            /// process with exit code 1.
            /// </summary>
            internal void OnRestartTimer(object state)
            {
                RestartTimer.Dispose();

                try
                {
                    LicenseKeyProvider.TerminateProcess(LicenseKeyProvider.GetCurrentProcess(), 1);
                }
                catch { }
            }
        }

        private partial class ProtectionState
        {
            private bool isValidated;
            private LicenseKeyProvider.LicenseDetails options;
            private LicenseKeyProvider.LicenseRecord policy;
            private System.Type targetType;
            private byte[] signature;
            private byte[] publicKey;
            internal static LicenseKeyProvider.ProtectionState Instance;
            internal System.Threading.Timer ExpiryTimer;
            internal LicenseKeyProvider.AttemptCounters Attempts;

            public ProtectionState(LicenseKeyProvider.LicenseDetails options, LicenseKeyProvider.LicenseRecord policy, System.Type targetType, byte[] signature,
                byte[] publicKey)
            {
                // The empty arrays are overwritten by the arguments straight after, so a null
                // argument leaves the field null.
                this.signature = new byte[] { };
                this.publicKey = new byte[] { };
                this.options = options;
                this.policy = policy;
                this.targetType = targetType;
                this.signature = signature;
                this.publicKey = publicKey;
            }

            /// <summary>
            /// Disposes ExpiryTimer if it is set and clears the static Instance; the ExpiryTimer
            /// field itself keeps its reference.
            /// </summary>
            public void StopTimers()
            {
                if (ExpiryTimer != null)
                {
                    ExpiryTimer.Dispose();
                }

                Instance = (LicenseKeyProvider.ProtectionState)null;
            }
        }
    }
}
