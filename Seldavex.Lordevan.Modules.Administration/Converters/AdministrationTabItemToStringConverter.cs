/*
 * Turns an AdministrationTabItem value into the localized caption for its administration tab,
 * upper-cased, for one-way binding in the view.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Seldavex.Lordevan.Modules.Administration.ViewModels;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.Modules.Administration.Converters
{
	internal class AdministrationTabItemToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value is unboxed straight to the enum, so a null or a value of another type
			// throws instead of yielding a fallback caption.
			var tab = (AdministrationTabItem)value;

			switch (tab)
			{
				case AdministrationTabItem.Export:
					// ToUpperInvariant applies invariant casing rules, so the culture argument
					// passed to Convert does not affect the casing.
					return Strings.Administration_TabItem_Export.ToUpperInvariant();
				case AdministrationTabItem.Print:
					return Strings.Common_Print.ToUpperInvariant();
				case AdministrationTabItem.Import:
					return Strings.Administration_TabItem_Import.ToUpperInvariant();
				case AdministrationTabItem.PatientDetails:
					return Strings.Administration_TabItem_PatientDetails.ToUpperInvariant();
				case AdministrationTabItem.AuditLogging:
					return Strings.Administration_TabItem_AuditLogging.ToUpperInvariant();
				case AdministrationTabItem.About:
					return Strings.Administration_TabItem_About.ToUpperInvariant();
				// Any number outside the six named tabs throws, so a new tab needs its own case
				// here.
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// ConvertBack throws, so bindings using this converter must not write back to the source.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
