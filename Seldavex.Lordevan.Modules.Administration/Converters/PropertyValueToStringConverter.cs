/*
 * Formats one audit log entry's old or new value as readable text, chosen by the binding
 * parameter. Patient entries go through a property-specific path with yes/no handling and enum and
 * country lookups, and all other entries go through a test path. Both paths reuse the shared
 * static converters declared at the end of the class.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.MaterialDesign.Converters;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.Modules.Administration.Converters
{
	internal class PropertyValueToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Returns null, not an empty string, when the bound item is not an AuditLogInformation
			// or no parameter was given.
			if (value is not AuditLogInformation auditLogInformation || parameter == null)
			{
				return null;
			}

			// Only the exact text "OldValue" selects the old value, and any other parameter, such
			// as "NewValue", selects the new value.
			var valueToConvert = parameter.ToString().Equals("OldValue") ? auditLogInformation.OldValue.ToString() : auditLogInformation.NewValue.ToString();

			// Only the exact entity name "Patient" takes the patient path, and every other entity
			// is treated as a test entry.
			if (auditLogInformation.Entity.Equals("Patient"))
			{
				return ConvertPatientPropertyValue(valueToConvert, auditLogInformation);
			}

			return ConvertTestPropertyValue(valueToConvert, auditLogInformation);
		}

		private static string ConvertPatientPropertyValue(string value, AuditLogInformation auditLogInformation)
		{
			// DataType holds a type name, so this compares against "Boolean" and the RiskFactor
			// type name. For example, "True" gives Yes, while "False" or any other non-empty text
			// gives No.
			if (auditLogInformation.DataType.Equals(typeof(bool).Name) || auditLogInformation.DataType.Equals(typeof(RiskFactor).Name))
			{
				if (string.IsNullOrEmpty(value))
				{
					return Strings.Unspecified;
				}

				return value.Equals("True") ? Strings.Yes : Strings.No;
			}

			// Property names are matched as exact strings, and unmatched properties fall through
			// unchanged as their raw text.
			switch (auditLogInformation.Property)
			{
				case "Gender":
					return (string)genderToStringConverter.Convert(value, typeof(string), null, CultureInfo.InvariantCulture);
				case "BirthOrder":
					return (string)birthOrderToStringConverter.Convert(value, typeof(string), null, CultureInfo.InvariantCulture);
				case "ReasonNotScreened":
					return (string)reasonNotScreenedToStringConverter.Convert(value, typeof(string), null, CultureInfo.InvariantCulture);
				case "CountryId":
					// CountryId is held as text of an integer. It is empty where no country was set
					// before, and then shows empty.
					return string.IsNullOrEmpty(value) ? string.Empty : (string)countryIdToStringConverter.Convert(int.Parse(value), typeof(string), null, CultureInfo.InvariantCulture);
				default:
					return value;
			}
		}

		/// <summary>
		/// For test entries, only Side and ScreeningStage are translated, and every other property
		/// is returned as stored.
		/// </summary>
		private static string ConvertTestPropertyValue(string value, AuditLogInformation auditLogInformation)
		{
			switch (auditLogInformation.Property)
			{
				case "Side":
					return (string)earSideToStringConverter.Convert(value, typeof(string), null, CultureInfo.InvariantCulture);
				case "ScreeningStage":
					return (string)screeningStageToStringConverter.Convert(value, typeof(string), null, CultureInfo.InvariantCulture);
				default:
					return value;
			}
		}

		#region Converters
		/// <summary>
		/// These converters are shared static instances, created once and reused by every Convert
		/// call on every instance of this class.
		/// </summary>
		private static readonly EarSideToStringConverter earSideToStringConverter = new();
		private static readonly ScreeningStageToStringConverter screeningStageToStringConverter = new();
		private static readonly GenderToStringConverter genderToStringConverter = new();
		private static readonly BirthOrderToStringConverter birthOrderToStringConverter = new();
		private static readonly ReasonNotScreenedToStringConverter reasonNotScreenedToStringConverter = new();
		private static LCIDToCountryStringConverter countryIdToStringConverter = new();
		#endregion

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
