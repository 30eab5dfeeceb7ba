using System;
using System.Globalization;
using System.Windows.Data;

namespace PlateRecognition.Client.Common
{
    /// <summary>The window skins the groups editor's text margins follow.</summary>
    public enum SkinDefines
    {
        Classic,
        Vista
    }

    /// <summary>
    /// The groups editor's converter from the system's version (Environment.OSVersion.Version) to its skin: Windows 6.x
    /// (Vista, 7, 8) draws the Vista skin, any other the classic one.
    /// </summary>
    public class DemodataPathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as Version)?.Major == 6 ? SkinDefines.Vista : SkinDefines.Classic;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
