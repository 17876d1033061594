using System;
using System.Windows.Data;
using System.Windows;

namespace CloudConnector.Controls.Converters
{
    /// <summary>
    /// Converter used to display a value in uppercase or lowercase
    /// </summary>
    public class CapitalizeConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets if the value must be displayed as lowercase instead of uppercase
        /// </summary>
        public bool IsInverted { get; set; }

        /// <summary>
        /// Calls ToString on the given object and changes its case
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null becomes an empty string, not null.
            if (value == null)
                return string.Empty;

            if (IsInverted == true)
            {
                // Invariant culture gives the same case mapping on every machine, whatever the
                // user's locale.
                return value.ToString().ToLowerInvariant();

            }
            else
            {
                return value.ToString().ToUpperInvariant();

            }
        }

        /// <summary>
        /// Not Implemented
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only. A two-way binding throws when it writes back.
            throw new NotImplementedException();
        }
    }
}
