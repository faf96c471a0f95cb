/*
 * Supplies licenses to the .NET component licensing system as a LicenseProvider subclass.
 * GetLicense blocks reentry with a static pending flag and forces inline evaluation at design
 * time. Otherwise it either evaluates inline or hands its four arguments to a BackgroundWorker
 * whose DoWork and completion handlers run under LicenseLock. Every evaluation path calls
 * oNyo9cYaC0 and then LicenseStateTracker.ll6L2XchpB. EnsureInitialized runs one evaluation for a
 * fixed type on a new provider, and the two Format methods build messages from resource format
 * strings, the license directory and an assembly name.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Management;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Resources;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using HostRuntime;

namespace Licensing
{
	[DesignTimeVisible(false)]
	internal partial class LicenseKeyProvider : LicenseProvider
	{
		[DllImport("user32.dll")]    internal static extern bool EnableWindow(IntPtr p0, bool p1);
		[DllImport("kernel32.dll", SetLastError=true)]    public static extern uint GetModuleFileName([In] IntPtr p0, [Out] StringBuilder p1, [In, MarshalAs(UnmanagedType.U4)] int p2);
		[DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]    internal static extern bool TerminateProcess(IntPtr p0, int p1);
		[DllImport("kernel32.dll", CharSet=CharSet.Ansi, SetLastError=true)]    internal static extern IntPtr GetCurrentProcess();
		[DllImport("kernel32", SetLastError=true)]
		private static extern uint GetFileSize(uint p0, IntPtr p1);
		[DllImport("kernel32", SetLastError=true)]
		private static extern uint ReadFile(uint p0, byte[] p1, uint p2, ref uint p3, IntPtr p4);
		/// <summary>
		/// The two CreateFile overloads differ in handle type; the uint form matches the uint
		/// handle parameters of GetFileSize, ReadFile, WriteFile and CloseHandle.
		/// </summary>
		[DllImport("kernel32", SetLastError=true)]
		private static extern uint CreateFile(string p0, uint p1, uint p2, IntPtr p3, uint p4, uint p5, IntPtr p6);
		[DllImport("kernel32.dll", CharSet=CharSet.Ansi)]
		private static extern IntPtr CreateFile(string p0, uint p1, int p2, IntPtr p3, int p4, int p5, IntPtr p6);
		[DllImport("kernel32.dll", SetLastError=true)]
		private static extern bool WriteFile(uint p0, byte[] p1, uint p2, ref uint p3, IntPtr p4);
		[DllImport("kernel32.dll", SetLastError=true)]
		private static extern bool CloseHandle(uint p0);
		[DllImport("iphlpapi.dll", CharSet=CharSet.Ansi)]    internal static extern int GetAdaptersInfo(IntPtr p0, ref long p1);
		private const int SeedValue = 1718264361;
		/// <summary>
		/// Equals 1/2^31 (1 / 2147483648), so a non-negative int times it lies in [0, 1).
		/// </summary>
		private const double IntScale = 4.656612873077393E-10;
		/// <summary>
		/// Equals 1/2^32 (1 / 4294967296), so any uint times it lies in [0, 1), since 4294967295 /
		/// 4294967296 is just under 1.
		/// </summary>
		private const double UIntScale = 2.3283064365386963E-10;
		private const uint XorShiftY = 842502087U;
		private const uint XorShiftZ = 3579807591U;
		private const uint XorShiftW = 273326509U;
		/// <summary>
		/// Win32 CreateFile access rights, share modes and creation dispositions, sized for the
		/// uint parameters of the CreateFile overload above.
		/// </summary>
		private const uint GenericWrite = 1073741824U;
		private const uint GenericRead = 2147483648U;
		private const uint FileShareRead = 1U;
		private const uint FileShareWrite = 2U;
		private const uint CreateNew = 1U;
		private const uint CreateAlways = 2U;
		private const uint OpenExisting = 3U;
		private const uint OpenAlways = 4U;
		/// <summary>
		/// Serializes license work: OnGetLicenseWork, OnLicenseWorkCompleted and EnsureInitialized
		/// each hold it while evaluating or notifying the state tracker.
		/// </summary>
		internal static object LicenseLock = new object();
		internal static object StateLock = new object();
		private static SortedList LicenseCache = new SortedList();
		private static SortedList ValidationCache = new SortedList();
		/// <summary>
		/// Set by GetLicense before it evaluates; while it is true, further GetLicense calls return
		/// at once, so a request made during evaluation does not start another.
		/// </summary>
		private static bool licenseRequestPending = false;
		/// <summary>
		/// Set before the lock is taken, so EnsureInitialized evaluates at most once per process,
		/// even if that evaluation throws.
		/// </summary>
		private static bool isInitialized = false;
		internal static byte[] EmptyPayload = new byte[0];
		private uint keyWord0;
		private uint keyWord1;
		private uint keyWord2;
		private uint keyWord3;
		private uint keyWord4;
		// Placeholder; supply the real key material.
		internal static byte[] KeyMaterial = new byte[32];
		// Placeholder; supply the real initialization vector.
		internal static byte[] InitVector = new byte[16];
		internal static string KeyPrefix = "";
		internal static string LicenseKey = "";
		private static System.Timers.Timer RenewalTimer;
		private static DateTime lastCheckTime;
		private static byte[] licenseBlob = new byte[0];
		private static bool IsActivated = false;
		private static string ActivationKey = string.Empty;
		private static string ProductId = string.Empty;
		private static string ProductVersion = string.Empty;
		private static string ClientName = string.Empty;
		private static bool IsTrial = false;
		private static bool IsExpired = false;
		private static object LockObject = new object();
		private static bool IsRevoked = false;
		internal static bool IsLicenseChecked = false;
		internal static int LicenseStatus = -1;
		internal static LicenseDetails ActiveLicenseInfo = null;
		private static string ActivationToken = null;
		internal static string LicenseToken = "";
		internal static string CompanyName = "";
		private static string RegistrationKey = "";
		private static bool IsRegistered = false;
		private static string MachineId = "";
		private static bool IsOnline = false;
		private static string LastError = "";
		private static bool HasError = false;
		private static string SignatureText = "";
		private static bool IsSigned = false;
		private static Hashtable FeatureFlags = new Hashtable();
		private static string EditionName = "";
		private static bool IsSubscription = false;
		private static string ServerToken = "";
		private static bool IsOffline = false;
		private static string ExpiryText = "";
		private static bool IsUpgradable = false;
		private static Hashtable ModuleOptions = new Hashtable();
		private static string RedirectUrl = "";
		private static bool IsRedirected = false;
		private static string Fingerprint = "";
		private static bool IsVerified = false;
		/// <summary>
		/// GetLicense compares this result with SeedValue to choose between background and inline
		/// evaluation.
		/// </summary>
		private static int GetSeed()
		{
			return SeedValue;
		}
		/// <summary>
		/// DoWork handler. n.Argument must be the four-element array built in GetLicense, holding
		/// context, type, instance and the bool in that order; the unboxing of element 3 throws if
		/// it is not a bool. The evaluation result becomes the worker's Result.
		/// </summary>
		private void OnGetLicenseWork(object e, DoWorkEventArgs n)
		{
			object[] array = (object[])n.Argument;
			LicenseContext val = array[0] as LicenseContext;
			Type val2 = array[1] as Type;
			object val3 = array[2];
			bool val4 = (bool)array[3];
			bool lockTaken = false;
			object obj = null;
			try
			{
				// Entering with a lockTaken flag lets the finally block call Exit only when the
				// lock was actually acquired.
				Monitor.Enter(obj = LicenseLock, ref lockTaken);
				n.Result = oNyo9cYaC0(val, val2, val3, val4, false, false, false, "", "", null, false, false, false);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(obj);
				}
			}
		}
		/// <summary>
		/// Runs after DoWork finishes and notifies the state tracker under LicenseLock, so the
		/// notice cannot interleave with an evaluation holding the lock.
		/// </summary>
		private void OnLicenseWorkCompleted(object e, RunWorkerCompletedEventArgs n)
		{
			bool lockTaken = false;
			object obj = null;
			try
			{
				Monitor.Enter(obj = LicenseLock, ref lockTaken);
				LicenseStateTracker.ll6L2XchpB();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(obj);
				}
			}
		}
		public override License GetLicense(LicenseContext e, Type n, object o, bool p)
		{
			// Set on every call, including reentrant calls that return early.
			LicenseStateTracker.zTiy11bBdh = true;
			// Reentrant or overlapping call: returns a license built with an empty string rather
			// than evaluating again.
			if (licenseRequestPending)
			{
				return new ValidatedLicense(this, "");
			}
			licenseRequestPending = true;
			bool flag = true;
			// Design-time use clears flag, so it always takes the inline path below.
			if (e != null && e.UsageMode == LicenseUsageMode.Designtime)
			{
				flag = false;
			}
			if (GetSeed() != SeedValue && flag)
			{
				BackgroundWorker val = new BackgroundWorker();
				val.DoWork += new DoWorkEventHandler(OnGetLicenseWork);
				val.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnLicenseWorkCompleted);
				// Packed in the order OnGetLicenseWork unpacks; the caller gets a license at once
				// while the worker evaluates.
				object[] argument = new object[4] { e, n, o, p };
				val.RunWorkerAsync(argument);
				return new ValidatedLicense(this, "");
			}
			// Inline path: evaluate, clear the pending flag so later calls evaluate again, then
			// notify the tracker.
			License license = oNyo9cYaC0(e, n, o, p, false, false, false, "", "", null, false, false, false);
			licenseRequestPending = false;
			LicenseStateTracker.ll6L2XchpB();
			return license;
		}
		internal static void EnsureInitialized()
		{
			if (isInitialized)
			{
				return;
			}
			isInitialized = true;
			bool lockTaken = false;
			object obj = null;
			try
			{
				Monitor.Enter(obj = LicenseLock, ref lockTaken);
				// A new provider instance evaluates a type resolved from a runtime type handle,
				// passing true both as the instance and as the final GetLicense argument.
				new LicenseKeyProvider().oNyo9cYaC0(null, Type.GetTypeFromHandle(ResourceLocator.ResourceStrings.GetTypeHandle(33554445)), (object)true, true, false, false, false, "", "", null, false, false, false);
				LicenseStateTracker.ll6L2XchpB();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(obj);
				}
			}
		}
		/// <summary>
		/// Formats resource string 140 with the license directory for the current context and an
		/// assembly name joined to e by resource string 166.
		/// </summary>
		internal static string FormatAssemblyLicenseError(string e)
		{
			string lhs = GetLicenseDirectory(LicenseManager.CurrentContext);
			return string.Format(CryptoFactory.CryptoHelper.GetString(140), lhs, Type.GetTypeFromHandle(ResourceLocator.ResourceStrings.GetTypeHandle(33554438)).Assembly.GetName().Name + CryptoFactory.CryptoHelper.GetString(166) + e);
		}
		/// <summary>
		/// Same as FormatAssemblyLicenseError except that it uses format string 172.
		/// </summary>
		internal static string FormatAssemblyLicenseMessage(string e)
		{
			string lhs = GetLicenseDirectory(LicenseManager.CurrentContext);
			return string.Format(CryptoFactory.CryptoHelper.GetString(172), lhs, Type.GetTypeFromHandle(ResourceLocator.ResourceStrings.GetTypeHandle(33554438)).Assembly.GetName().Name + CryptoFactory.CryptoHelper.GetString(166) + e);
		}
	}
}
