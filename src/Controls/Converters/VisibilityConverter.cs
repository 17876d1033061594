/*
 * Maps a nullable boolean to a Visibility for WPF bindings, and maps it back. IsInverted swaps
 * which input shows the element, and IsCollapsing picks Collapsed rather than Hidden for the
 * non-visible case.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace CloudConnector.Controls.Converters
{
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class VisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets wheter or not the boolean to Visibilty conversion must be inverted
        /// </summary>
        public bool IsInverted { get; set; }

        public bool IsCollapsing { get; set; }
        
        private Visibility NotVisible
        {
            get
            {
                if(IsCollapsing)
                return Visibility.Collapsed;
                else
                   return Visibility.Hidden;
            }
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null counts as not true, so it hides the element when IsInverted is false and shows
            // it when IsInverted is true. A non-bool value fails this cast.
            bool? val = (bool?)value;

            if (val == true && IsInverted == false)
                return Visibility.Visible;
            else
                if (val != true && IsInverted == true)
                    return Visibility.Visible;
                else
                    return NotVisible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var enumDefined = Enum.IsDefined(typeof(Visibility), value);
            // Only Visible maps to !IsInverted; Hidden and Collapsed both map to IsInverted.
            if (enumDefined == true && ((Visibility)value) == Visibility.Visible)
                return !IsInverted;

            return IsInverted;
        }
    }
}
