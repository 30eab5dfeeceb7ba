using System.Windows.Media;

namespace GUISDK.Themes
{
    /// <summary>The client's look: the fonts and brushes the plug-ins draw with.</summary>
    public static class StyleDictionary
    {
        public static readonly FontFamily RegularFontFamily = new FontFamily("Segoe UI");

        public static readonly SolidColorBrush OrangeBrush = Brushes.Orange;

        public static readonly SolidColorBrush WhiteBrush = Brushes.White;

        public static readonly SolidColorBrush LightBrush = Brushes.LightGray;

        /// <summary>The near-white behind the report charts' pictures.</summary>
        public static readonly SolidColorBrush VeryLightBrush = Brushes.WhiteSmoke;

        public static readonly SolidColorBrush DarkGrayBrush = Brushes.DarkGray;

        public static readonly SolidColorBrush DarkBrush = new SolidColorBrush(Color.FromRgb(0x2D, 0x2D, 0x30));

        /// <summary>The opacity of the panels drawn over the video.</summary>
        public const double ComponentOpacity = 0.7;

        public static readonly SolidColorBrush BlueBrush = Brushes.DodgerBlue;

        /// <summary>The visitor report's pie slices (111; values chosen, named by their colours).</summary>
        public static readonly SolidColorBrush GreenBrushClient = Brushes.MediumSeaGreen;
        public static readonly SolidColorBrush LightGreenBrushClient = Brushes.LightGreen;
        public static readonly SolidColorBrush DarkYellowBrushClient = Brushes.Goldenrod;
        public static readonly SolidColorBrush OrangeBrushForMouseOver = Brushes.DarkOrange;
        public static readonly SolidColorBrush BlueBrushForMouseOver = Brushes.RoyalBlue;
        public static readonly SolidColorBrush MediumGrayBrush = Brushes.Gray;
        public static readonly SolidColorBrush RedBrush = Brushes.Red;

        /// <summary>The grey behind a settings window's side panels.</summary>
        public static readonly SolidColorBrush MainGrayBackgroundBrush = Brushes.Gray;

        /// <summary>The small text of the labels drawn over the video.</summary>
        public const double SmallFontSize = 11;

        /// <summary>The regular text size (WPF's own default; 091's plate labels on rows over 40 high).</summary>
        public const double RegularFontSize = 12;

        /// <summary>The corner radius of the labels' backgrounds.</summary>
        public const double CornerRadiusUnit = 2;

        /// <summary>The opacity of what is shown disabled (and of the labels' dark backgrounds).</summary>
        public const double DisabledOpacity = 0.5;
    }
}
