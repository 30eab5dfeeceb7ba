/*
 * Two one-way WPF converters read a Tuple of a ChannelSelection and a string: one yields the
 * string, the other reports whether the selection has any checked object. Any other input type
 * yields null, and converting back throws, so both suit only one-way bindings.
 */
using HeatMaps.GUI.Report;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

class ItemNameConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!(value is Tuple<ChannelSelection, String>))
        {
            return null;
        }
        return ((Tuple<ChannelSelection, String>)value).Item2;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

class AnySelectedConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!(value is Tuple<ChannelSelection, String>))
        {
            return null;
        }
        // Entries with a false value count as unchecked, and an empty dictionary falls through to
        // false.
        Dictionary<Guid, bool> CheckedObjects = ((Tuple<ChannelSelection, String>)value).Item1.GetCheckedObjects();
        foreach (var key in CheckedObjects.Keys)
        {
            if (CheckedObjects[key])
            {
                return true;
            }
        }

        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
