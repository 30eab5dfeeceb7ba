/*
 * Binding converter that maps a connection test status to a brush. It returns blue for a
 * successful test or for loading devices, and orange for any other status or any non-status value.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using GUISDK.Themes;

namespace OrionPlugin.GUI
{
    internal class OrionStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and values of other types fail this pattern and fall through to the orange
            // default.
            if (value is ConnectionTestStatus state)
            {
                switch (state)
                {
                    case ConnectionTestStatus.TestSuccessful:
                    case ConnectionTestStatus.DevicesLoading:
                        return StyleDictionary.BlueBrush;
                }
            }

            return StyleDictionary.OrangeBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
