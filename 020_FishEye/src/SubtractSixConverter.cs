/*
 * One-way WPF converter that shortens a bound double by 6.
 */
using System;
using System.Globalization;
using System.Windows.Data;

internal class SubtractSixConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return null;
        // The unboxing cast works only for a boxed double; any other type throws. For example, 400
        // becomes 394.
        return (double)value - 6d;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Bindings that use this converter must be one-way.
        throw new NotSupportedException();
    }
}
