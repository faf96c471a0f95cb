/*
 * Maps a PickListTarget to the localized, plural name of that pick list for display, without
 * changing its case.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.Modules.Administration.Converters
{
	public class PickListTargetToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null or non-PickListTarget value yields an empty string instead of throwing,
			// unlike the tab converter.
			if (value is not PickListTarget pickListTarget)
			{
				return string.Empty;
			}

			switch (pickListTarget)
			{
				case PickListTarget.Screener:
					return Strings.Common_Screeners;
				case PickListTarget.Facility:
					return Strings.Common_Facilities;
				case PickListTarget.Physician:
					return Strings.Common_Physicians;
				case PickListTarget.Insurance:
					return Strings.Configuration_TabItem_Insurances;
				case PickListTarget.NurseryType:
					return Strings.Configuration_TabItem_NurseryTypes;
				case PickListTarget.Races:
					return Strings.Configuration_TabItem_Races;
				// Enum values without a case here also show as empty text, so a new target stays
				// blank until it is added.
				default:
					return string.Empty;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
