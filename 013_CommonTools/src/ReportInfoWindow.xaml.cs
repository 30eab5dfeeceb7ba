/// <summary>
/// Returns fixed #rrggbb color strings; BorderColor and GridLineColor give the same value, as do
/// BackgroundColor and LabelColor.
/// </summary>
public static class ThemeColors
{
    public static string PrimaryColor
    {
        get { return "#0094d1"; }
    }

    public static string BorderColor
    {
        get { return "#ebebeb"; }
    }

    public static string BackgroundColor
    {
        get { return "#ffffff"; }
    }

    public static string GridLineColor
    {
        get { return "#ebebeb"; }
    }

    public static string LabelColor
    {
        get { return "#ffffff"; }
    }
}
