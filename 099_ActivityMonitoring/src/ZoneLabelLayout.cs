/// <summary>
/// The size of a zone's label over the video: its font follows the panel's width, and a panel too narrow shows no
/// labels (the activity monitoring and crowd counter visualisers).
/// </summary>
internal class ZoneLabelLayout
{
    private const double MinPanelWidth = 200.0;

    /// <summary>The labels' font size for a panel this wide: a fortieth of the width, from 8 to 16.</summary>
    public double GetRelative(double panelWidth)
    {
        var size = panelWidth / 40.0;
        if (size < 8.0) return 8.0;
        return size > 16.0 ? 16.0 : size;
    }

    /// <summary>Labels are drawn only on a panel at least 200 wide.</summary>
    public bool NeedDrawZoneName(double panelWidth)
    {
        return panelWidth >= MinPanelWidth;
    }
}
