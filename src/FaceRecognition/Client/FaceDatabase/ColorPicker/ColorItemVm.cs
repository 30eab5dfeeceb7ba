/*
 * A palette entry holding one solid brush, whose color the picker compares with a group's color
 * and writes back to it.
 */
using System.Windows.Media;

namespace FaceRecognition.Client.FaceDatabase.ColorPicker
{
    internal class ColorItemVm : ColorPickerItemVm
    {
        public SolidColorBrush ColorBrush
        {
            get => NotifyPropertyGet(() => ColorBrush);
            set => NotifyPropertySet(() => ColorBrush, value);
        }
    }
}
