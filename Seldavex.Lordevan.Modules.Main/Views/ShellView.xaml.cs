/*
 * Main window. It restores the saved window state, blocks closing while an edit or dialog is open,
 * saves the state on close, and after the first render traces window and screen sizes.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.EditMode;
using Seldavex.Lordevan.Utilities;
using MahApps.Metro.Controls;
using DRATELIO.Common.Tracking.Wpf;
using Point = System.Drawing.Point;

namespace Seldavex.Lordevan.Modules.Main.Views
{
	public partial class ShellView : MetroWindow
	{

		public ShellView()
		{
			InitializeComponent();

			PreviewIndicator.Visibility = PreviewInfo.IsPreview ? Visibility.Visible : Visibility.Collapsed;

			WindowState = Properties.Settings.Default.WindowState;

			Closing += (sender, args) =>
				{
					// Closing is refused outright while editing or while a dialog is open; the
					// state is not saved in that case.
					if(EditModeService.Instance.IsEditing || DialogHost.IsOpen)
					{
						args.Cancel = true;
						return;
					}

					// A minimized state is not stored, so the next start opens in the last normal
					// or maximized state.
					if(WindowState != WindowState.Minimized)
					{
						Properties.Settings.Default.WindowState = WindowState;
					}
				};
			Closed += (sender, args) =>
				{
					// Saving waits for Closed, after Closing has written the state and can no
					// longer cancel.
					Properties.Settings.Default.Save();
				};
		}

		private void CrashIt_Click(object sender, RoutedEventArgs e)
		{
			throw new Exception("This is a test exception\nfor demonstrating the crash report");
		}
		
		private void NotifyMe_Click(object sender, RoutedEventArgs e)
		{
			NotificationService.Instance.Notify(
				nameof(ShellView),
				"This is a demonstration notification",
				"OK",
				_ => { }
			);
		}

		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);

			// The screen holding the window's top-left corner is chosen, falling back to the
			// primary screen when no screen contains it.
			var screen = Screen.AllScreens.FirstOrDefault(s => s.Bounds.Contains(new Point((int)Left, (int)Top))) ?? Screen.PrimaryScreen;
			switch(WindowState)
			{
				case WindowState.Normal:
				case WindowState.Minimized:
					Tracker.Instance.TrackTrace($"Window size: {Width}x{Height}", TraceEventType.Information);
					break;
				case WindowState.Maximized:
					Tracker.Instance.TrackTrace($"Window size: {screen.Bounds.Width}x{screen.Bounds.Height}", TraceEventType.Information);
					break;
			}
		
			Tracker.Instance.TrackTrace($"Window state: {WindowState}", TraceEventType.Information);
			Tracker.Instance.TrackTrace($"Screen resolution: {screen.Bounds.Width}x{screen.Bounds.Height}", TraceEventType.Information);
			Tracker.Instance.TrackTrace($"Number of screens: {Screen.AllScreens.Length}", TraceEventType.Information);
		}
	}
}
