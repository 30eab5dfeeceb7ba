/*
 * Maps an element height to a font size for XAML bindings: above 40 gives the theme's regular
 * size, above 30 the small size, and anything else 9.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using GUISDK.Themes;

namespace PlateRecognition.Client.Visualizing
{
    public class HeighToFontSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double; exactly 40 falls into the small size.
            var height = (double) value;

            if (height > 40)
            {
                return StyleDictionary.RegularFontSize;
            }
            if (height > 30)
            {
                return StyleDictionary.SmallFontSize;
            }

            return 9;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; converting back throws.
            throw new NotSupportedException();
        }
    }
}
