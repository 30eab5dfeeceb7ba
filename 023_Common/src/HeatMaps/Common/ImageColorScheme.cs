namespace HeatMaps.Common
{
    /// <summary>The heat maps' colour schemes, as the client's menu and report choose them.</summary>
    public enum ImageColorScheme
    {
        BlueGreenYellowRed,
        BlueRed,
        VioletYellow,
        Full,
        Half,
        BlackAndWhite,
        Colored
    }
}
