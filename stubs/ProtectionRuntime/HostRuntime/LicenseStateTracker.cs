// Stand-in for the copy-protection runtime's licence state. It refuses to load any licence file,
// grants nothing, and only records the status the protected code reports to it.
using System.ComponentModel;
using LicenseFileLib;
using ResponseActions;
using TamperDetection;

namespace HostRuntime
{
    public static class LicenseStateTracker
    {
        private static readonly LicenseState State = new LicenseState();

        public delegate void RefreshHandler();

        /// <summary>
        /// Never raised here: no licence is ever loaded, so there is nothing to refresh.
        /// </summary>
        public static event RefreshHandler Refreshed;

        /// <summary>
        /// Set by the licence provider on every licence request.
        /// </summary>
        public static bool zTiy11bBdh;

        /// <summary>
        /// Refuses: the licence file is encrypted and is not decoded here.
        /// </summary>
        public static void Load(byte[] data)
        {
            throw new LicenseException(typeof(LicenseFile));
        }

        /// <summary>
        /// Load refuses, so no licence file is ever loaded.
        /// </summary>
        public static LicenseFile GetLicenseFile()
        {
            return null;
        }

        public static LicenseState c0dLSsCP8U()
        {
            return State;
        }

        /// <summary>
        /// Called when a licence request ends; there is no granted state to finish.
        /// </summary>
        public static void ll6L2XchpB()
        {
        }

        /// <summary>
        /// Called when a floating licence expires; no session was ever granted here.
        /// </summary>
        public static void NT8LlCOPE0()
        {
        }

        /// <summary>
        /// Called with the id of an expired remote session; no session was ever granted here.
        /// </summary>
        public static void DKRL9COUbe(string sessionId)
        {
        }
    }

    /// <summary>
    /// Records the last licence status reported; it grants nothing.
    /// </summary>
    public class LicenseState
    {
        private LicenseStatus status;
        private TamperSource source;

        public bool WYtLKPiq6f;

        public LicenseStatus MveLgCCMJE
        {
            set { this.status = value; }
        }

        public TamperSource o6Ffp4sGBx()
        {
            return this.source;
        }

        public LicenseStatus W9jfscFcmi()
        {
            return this.status;
        }

        public void KUnfUbKA2e(LicenseStatus value)
        {
            this.status = value;
        }

        public void eovfKCXhKl(LicenseStatus value)
        {
            this.status = value;
        }

        public void dN1f7hbXNQ(LicenseStatus value)
        {
            this.status = value;
        }
    }
}
