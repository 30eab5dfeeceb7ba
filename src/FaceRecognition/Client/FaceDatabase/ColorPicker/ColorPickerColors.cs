/*
 * Hex #RRGGBB strings the color picker offers. DefaultColor has the same value as
 * OrangeColorPicker, so the default shows up as the orange choice.
 */
namespace FaceRecognition.Client.FaceDatabase.ColorPicker
{
    internal static class ColorPickerColors
    {
        public const string DefaultColor = "#FF5C00";

        public const string RedColorPicker = "#FF0000";
        public const string OrangeColorPicker = "#FF5C00";
        public const string YellowColorPicker = "#F8C01A";
        public const string LimeColorPicker = "#00FF00";
        public const string GreenColorPicker = "#00B050";
        public const string LightBlueColorPicker = "#00FFFF";
        public const string BlueColorPicker = "#0000FF";
        public const string PinkColorPicker = "#FF00FF";
        public const string MagentaColorPicker = "#7030A0";
    }
}
