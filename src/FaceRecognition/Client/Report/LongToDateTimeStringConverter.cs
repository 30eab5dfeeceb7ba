/*
 * Converts a tick count, given as a long or as a numeric string, into a short time string for
 * one-way binding.
 */
namespace FaceRecognition.Client.Report
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;

    using FaceRecognition.Events;

    /// <summary>
    /// Конвертер тиков в строку времени.
    /// </summary>
    internal class LongToDateTimeStringConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are neither long nor string, such as null, keep 0 ticks and show
            // midnight.
            long time = 0;

            if (value is long)
            {
                time = (long)value;
            }

            // A string that is not a valid long yields an empty string.
            if (value is string && !long.TryParse((string)value, out time))
            {
                return string.Empty;
            }

            // Example: 342000000000 ticks (9.5 hours) gives 09:30 or 9:30 AM in the current
            // culture, because ToShortTimeString ignores the culture argument; ticks outside
            // DateTime's range throw.
            var dateTime = new DateTime(time);

            return dateTime.ToShortTimeString();
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // No reverse conversion: UnsetValue makes the binding skip the update.
            return DependencyProperty.UnsetValue;
        }
    }
}
