using System;
using System.Globalization;
using System.Windows.Data;

namespace Seldavex.Lordevan.MaterialDesign.Converters
{
    /// <summary>
    /// Shows a member of <typeparamref name="TEnum"/> as its translated text. Bindings hand the
    /// member itself, the audit log the text it was stored as (its name or number); anything else
    /// shows as blank.
    /// </summary>
    public abstract class EnumToStringConverter<TEnum> : IValueConverter where TEnum : struct
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text && Enum.TryParse(text, out TEnum parsed))
            {
                value = parsed;
            }

            return value is TEnum member ? ToText(member) : string.Empty;
        }

        protected abstract string ToText(TEnum value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
