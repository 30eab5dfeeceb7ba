using System;
using System.Globalization;
using System.Windows.Data;

namespace GUISDK
{
    /// <summary>Value converters the plug-ins' XAML takes by x:Static (BooleanInverter: true to false and back).</summary>
    public static class GlobalConverters
    {
        public static readonly IValueConverter BooleanInverter = new BooleanInverterConverter();

        private class BooleanInverterConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
        }
    }
}
