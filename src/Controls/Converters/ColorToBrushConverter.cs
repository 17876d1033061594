using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;

namespace CloudConnector.Controls.Converters
{
    /// <summary>
    /// Converter used to convert a value of type <see cref="System.Windows.Media.Color"/> to a value of type <see cref="System.Windows.Media.Brush"/>
    /// </summary>
    [ValueConversion(typeof(Color), typeof(SolidColorBrush))]
    public class ColorToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Converts a color to a SolidColorBrush (or a SolidColorBrush to a color)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Accepts either type in either direction, so one instance works whichever side holds
            // the Color. Anything else, null included, becomes a transparent brush.
            if (value is Color)
                return new SolidColorBrush((Color)value);
            else if (value is SolidColorBrush)
                return (value as SolidColorBrush).Color;
            else
                return new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Converts a SolidColorBrush to a color (or a color to a SolidColorBrush)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same as Convert, except that unknown input gives a Color instead of a brush.
            if (value is Color)
                return new SolidColorBrush((Color)value);
            else if (value is SolidColorBrush)
                return (value as SolidColorBrush).Color;
            else
                return Colors.Transparent;
        }
    }
}
