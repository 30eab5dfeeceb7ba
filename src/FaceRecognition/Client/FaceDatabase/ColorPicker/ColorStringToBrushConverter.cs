/*
 * Parses a color string with WPF's BrushConverter and casts the result to a solid brush; an
 * unparsable string makes the conversion throw.
 */
using System.Windows.Media;

namespace FaceRecognition.Client.FaceDatabase.ColorPicker
{
    public static class ColorStringToBrushConverter
    {
        public static SolidColorBrush Convert(string color)
        {
            BrushConverter conv = new BrushConverter();
            return (SolidColorBrush)conv.ConvertFrom(color);
        }
    }
}
