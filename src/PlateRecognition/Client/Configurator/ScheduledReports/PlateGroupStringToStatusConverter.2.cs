/*
 * Turns a bound message string into a validation status: an empty message means Undefined, any
 * text means Wrong, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using GUISDK;
using GUISDK.Validators;

namespace PlateRecognition.Client.Configurator.ScheduledReports
{
    internal class PlateGroupStringToStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string message = value as string;

            // Anything that is not a string, null included, throws here, so the bound source must
            // always hold a string, and an empty one when there is no message.
            if (!(value is string))
            {
                throw new ArgumentNullException("value", "PlateGroup: null message!");
            }

            return string.IsNullOrEmpty(message) ? ValidationStatus.Undefined : ValidationStatus.Wrong;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
