using System.Configuration;
using System.ComponentModel;

namespace Seldavex.Lordevan.Modules.Main.Properties
{
	// This class allows you to handle specific events on the settings class:
	//  The SettingChanging event is raised before a setting's value is changed.
	//  The PropertyChanged event is raised after a setting's value is changed.
	//  The SettingsLoaded event is raised after the setting values are loaded.
	//  The SettingsSaving event is raised before the setting values are saved.
	internal sealed partial class Settings
	{
		private void SettingChangingEventHandler(object sender, SettingChangingEventArgs e)
		{
		}

		/// <summary>
		/// Setting e.Cancel here would stop a save, including the one made when the shell window
		/// closes.
		/// </summary>
		private void SettingsSavingEventHandler(object sender, CancelEventArgs e)
		{
		}
	}
}
