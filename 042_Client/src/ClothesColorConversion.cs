/// <summary>The clothes colours between the settings (System.Drawing) and the settings window (WPF).</summary>
static class ClothesColorConversion
{
    public static System.Windows.Media.Color ConvertColor(this System.Drawing.Color color)
    {
        return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
    }

    public static System.Drawing.Color ConvertColor(this System.Windows.Media.Color color)
    {
        return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}
