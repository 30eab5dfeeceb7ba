/*
 * Maps a bound plate group string to a ValidationStatus: an empty string gives Unknown and any
 * other string gives Valid. Only one-way binding is supported.
 */
using GUISDK;
using System;
using System.Globalization;
using System.Windows.Data;

namespace PlateRecognition.Client.Configurator.ScheduledReports
{
    class PlateGroupStringToStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = value as string;

            // A null value also fails this type test and throws, so only an empty string reaches
            // Unknown.
            if (!(value is string))
            throw new ArgumentNullException("value", "PlateGroup: null message!");
            else
            return string.IsNullOrEmpty(str) ? ValidationStatus.Unknown : ValidationStatus.Valid;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
