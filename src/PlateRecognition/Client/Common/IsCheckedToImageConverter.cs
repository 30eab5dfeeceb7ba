/*
 * Turns a boolean into the pack URI of a play or pause image, for a toggle that shows which state
 * it is in.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PlateRecognition.Client.Common
{
    public class IsCheckedToImageConverter : IValueConverter
    {
        private const string Play = "pack://application:,,,/PlateRecognition.Client;component/Common/Images/play.png";
        private const string Pause = "pack://application:,,,/PlateRecognition.Client;component/Common/Images/pause.png";

        /// <summary>
        /// True maps to the play image and false to the pause image. The value must be a boxed
        /// bool, or the cast throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isChecked = (bool)value;
            return new Uri(isChecked ? Play : Pause);
        }

        /// <summary>
        /// Converting back always throws, so only one-way bindings can use this converter.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
