/// <summary>
/// The colours of the scheduled people counting report's HTML table (values chosen: a blue header with white text,
/// grey borders, white and light grey rows).
/// </summary>
internal static class ReportColors
{
    public static string HeaderBackground()
    {
        return "#3C6E9F";
    }

    public static string CellBorder()
    {
        return "#C8C8C8";
    }

    public static string TableBorder()
    {
        return "#808080";
    }

    public static string LightRow()
    {
        return "#FFFFFF";
    }

    public static string DarkRow()
    {
        return "#EEEEEE";
    }
}
