/*
 * Turns a boolean into the pack URI of one of two arrow images, so a binding can show a selected
 * or unselected arrow.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PlateRecognition.Client.Common
{
    public class BooleanToImageConverter : IValueConverter
    {
        private const string ArrowSelect = "pack://application:,,,/PlateRecognition.Client;component/Common/Images/arrow_select.png";
        private const string ArrowNoSelect = "pack://application:,,,/PlateRecognition.Client;component/Common/Images/arrow_no_select.png";

        /// <summary>
        /// The value must be a boxed bool; any other type, or null, makes the cast throw. The
        /// result is a Uri, not an image, so the target property must accept a URI source.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isSelected = (bool)value;
            if (!isSelected)
                return new Uri(ArrowNoSelect);
            return new Uri(ArrowSelect);
        }

        /// <summary>
        /// Only one-way bindings can use this converter, because converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
