/*
 * One-way WPF value converter that shows a HeatMapDecayTime as its localized description; any
 * other value becomes null, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using GUISDK.Helpers;
using HeatMaps.Logic;

public class DecayTimeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is HeatMapDecayTime)
        {
            return ((HeatMapDecayTime)value).GetLocalizedDescription();
        }

		return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
