/*
 * WPF converter that turns a SceneType into its localized description through GetDescription; any
 * other value gives null, and converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using AbandonedObjectDetection;

public class SceneTypeToDescriptionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is SceneType)
        {
            var type = (SceneType)value;
            return type.GetDescription();
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
