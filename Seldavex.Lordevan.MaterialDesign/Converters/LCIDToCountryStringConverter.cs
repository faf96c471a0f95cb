using System;
using System.Globalization;
using System.Windows.Data;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.MaterialDesign.Converters
{
    /// <summary>
    /// Shows a country, given as the LCID of one of its cultures, by its display name; an unknown
    /// LCID or another value shows as blank.
    /// </summary>
    public class LCIDToCountryStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int lcid ? CountryHelper.GetCountryDisplayName(lcid) ?? string.Empty : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
