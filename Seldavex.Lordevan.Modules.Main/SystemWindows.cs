using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Seldavex.Lordevan.Modules.Main
{

	// http://pinvoke.net/default.aspx/User32/ShowWindow.html
	public class SystemWindows
	{
		private const int SW_RESTORE = 9;

		[DllImport("User32.dll", SetLastError = false)]
		private static extern bool SetForegroundWindow(IntPtr handle);

		[DllImport("User32.dll", SetLastError = false)]
		private static extern bool ShowWindow(IntPtr handle, int nCmdShow);

		[DllImport("User32.dll", SetLastError = false)]
		private static extern bool IsIconic(IntPtr handle);

		/// <summary>
		/// Brings the first running process with this name to the front; the name is passed without
		/// the .exe extension, as GetProcessesByName expects. Does nothing if none runs.
		/// </summary>
		public static void BringProcessToFront(string assemblyName)
		{
			// Get a collection of the same process that is running.
			var runningProcesses = Process.GetProcessesByName(assemblyName);

			if(runningProcesses.Length > 0)
			{
				// This is the process instance.
				var runningHearSIMInstance = runningProcesses[0].MainWindowHandle;

				//If it's iconic(minimized) then restore it
				if(IsIconic(runningHearSIMInstance))
				{
					// A minimized window has to be restored first; bringing it to the foreground
					// alone leaves it minimized.
					ShowWindow(runningHearSIMInstance, SW_RESTORE);
				}

				// Set the main window visibility.
				SetForegroundWindow(runningHearSIMInstance);
			}
		}
	}
}
