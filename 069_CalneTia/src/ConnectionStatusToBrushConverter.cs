/*
 * Maps a connection test status to the brush a WPF binding shows: the in-progress and successful
 * states get the blue brush, and every other state gets the orange one.
 */
using GUISDK.Themes;
using System;
using System.Globalization;
using System.Windows.Data;
using CalneTia.Settings.GeneralSettings;

internal class ConnectionStatusToBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null or non-status value becomes the enum's zero value, so its colour is that status's
        // colour.
        switch ((value as ConnectionTestStatus?).GetValueOrDefault())
        {
            case ConnectionTestStatus.InProgress:
            case ConnectionTestStatus.TestSuccessful:
                return StyleDictionary.BlueBrush;
            default:
                return StyleDictionary.OrangeBrush;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
