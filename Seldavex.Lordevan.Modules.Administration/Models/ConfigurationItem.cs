/*
 * Wraps a Configuration with a selection flag for list views. IsSelected raises change
 * notification only when the flag actually flips.
 */
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;
using Prism.Mvvm;

namespace Seldavex.Lordevan.Modules.Administration.Models
{
	class ConfigurationItem : ViewModelBase
	{
		private bool isSelected;

		public ConfigurationItem(Configuration configuration)
		{
			Configuration = configuration;
		}

		public bool IsSelected
		{
			get => isSelected;
			set
			{
				if (value == isSelected)
				{
					return;
				}

				isSelected = value;
				OnPropertyChanged();
			}
		}

		public Configuration Configuration { get; }
	}
}
