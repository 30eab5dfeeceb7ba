using System.Windows.Media;

namespace GUISDK.Themes
{
    /// <summary>The client's look: the fonts and brushes the plug-ins draw with.</summary>
    public static class StyleDictionary
    {
        public static readonly FontFamily RegularFontFamily = new FontFamily("Segoe UI");

        public static readonly Brush OrangeBrush = Brushes.Orange;

        public static readonly Brush BlueBrush = Brushes.DodgerBlue;
    }
}
