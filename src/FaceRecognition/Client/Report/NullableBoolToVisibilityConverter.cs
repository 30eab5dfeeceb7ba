/*
 * Converts a nullable bool into a WPF Visibility for one-way bindings. Null and true show the
 * element and false collapses it. Converting back throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace FaceRecognition.Client.Report
{
    internal class NullableBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unset value keeps the element visible rather than hiding it.
            if (value == null)
            {
                return Visibility.Visible;
            }

            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
