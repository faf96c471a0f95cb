/*
 * Maps a ReportFormat value to the localized name of the basic or detailed report layout, for
 * one-way display.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Seldavex.Lordevan.Services.Print;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.Modules.Administration.Converters
{
	internal class ReportFormatToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value is unboxed directly, so a null or an object of another type throws here.
			var reportFormat = (ReportFormat)value;

			switch (reportFormat)
			{
				case ReportFormat.Basic:
					return Strings.ReportFormatToStringConverter_Convert_Basic;
				case ReportFormat.Detailed:
					return Strings.ReportFormatToStringConverter_Convert_Detailed;
				// Formats other than Basic and Detailed throw instead of showing text.
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
