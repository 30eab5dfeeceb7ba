using System.Windows.Media;

namespace AutoVPRSPlugin.Database
{
    /// <summary>
    /// A plate group's colour as the client paints its rows and slots (ARGB, alpha in the top byte); here, not on DBGroup,
    /// which the server loads where WPF's types do not.
    /// </summary>
    public static class DBGroupColors
    {
        public static Color GetColor(this DBGroup group)
        {
            int argb = group.GetNativeColor();
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        /// <summary>The colour picked in the group editor, packed as GetColor unpacks it.</summary>
        public static void SetColor(this DBGroup group, Color color)
        {
            group.SetColor((color.A << 24) | (color.R << 16) | (color.G << 8) | color.B);
        }
    }
}
