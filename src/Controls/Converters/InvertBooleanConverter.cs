using System;
using System.Windows.Data;

namespace CloudConnector.Controls.Converters
{
    /// <summary>
    /// Converter class
    /// </summary>
    [ValueConversion(typeof(Boolean), typeof(Boolean))]
    public class InvertBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Convert a boolean to its inverted form
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxes directly, so null or a non-bool value throws. Both directions are the same,
            // since inverting twice gives back the original.
            return !(bool)value;
        }

        /// <summary>
        /// Convert an inverted boolean back to a normal one
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
