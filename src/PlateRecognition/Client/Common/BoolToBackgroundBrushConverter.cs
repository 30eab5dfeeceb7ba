/*
 * Turns a bool binding value into a background brush: true gives a brush with default colour,
 * false a translucent red one; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace PlateRecognition.Client.Common
{
    public class BoolToBackgroundBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value fails the unboxing cast.
            return (bool) value == true ? new SolidColorBrush() : new SolidColorBrush(Color.FromArgb(75, 255, 0, 0));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
