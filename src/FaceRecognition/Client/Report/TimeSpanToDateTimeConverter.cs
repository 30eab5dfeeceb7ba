/*
 * Maps a TimeSpan to a DateTime on the first day of year 1 by adding it to DateTime.MinValue, and
 * back by subtracting, so a round trip is exact.
 */
namespace FaceRecognition.Client.Report
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Конвертер TimeSpan в DateTime.
    /// </summary>
    internal class TimeSpanToDateTimeConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing throws for null or a non-TimeSpan value; example: 02:30 becomes
            // 0001-01-01 02:30.
            var dateTime = (TimeSpan)value;

            return DateTime.MinValue + dateTime;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (DateTime)value - DateTime.MinValue;
        }
    }
}
