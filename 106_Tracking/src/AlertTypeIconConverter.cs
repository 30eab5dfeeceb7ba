/*
 * Maps an alert zone type to the 20-pixel path icon template looked up by name in
 * PathIconDictionary, for one-way WPF bindings. Line, moving-in-zone and long-time-in-zone types
 * each get their own icon. Any other value of the enum, or a bound value that is not an
 * AlertZoneType at all, throws instead of falling back to a default icon.
 */
using System;
using System.Windows.Data;
using CommonTools.Algorithms.Tracking;
using GUISDK.Themes;

// ReSharper disable once InconsistentNaming
internal class AlertTypeIconConverter : IValueConverter
{
    #region IValueConverter

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A null or differently typed value fails here, so the cast below cannot throw
        // InvalidCastException.
        if (!(value is AlertZoneType))
            throw new ArgumentException(nameof(value));

        object result;
        switch ((AlertZoneType)value)
        {
            case AlertZoneType.LineIntersection:
                result = PathIconDictionary.GetTemplateByName("Line20Px");
                break;

            case AlertZoneType.MovingInZone:
                result = PathIconDictionary.GetTemplateByName("RectangleWithArrow20Px");
                break;

            case AlertZoneType.LongTimeZoneMoving:
                result = PathIconDictionary.GetTemplateByName("TimeZone20Px");
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(value));
        }

        return result;
    }

    /// <summary>
    /// Icons are display-only, so converting back is refused.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    #endregion IValueConverter
}
