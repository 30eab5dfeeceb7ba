/// <summary>
/// Sizes the tampering text by the width of the panel it is drawn on: the font grows with the panel, and a panel too
/// narrow for the text shows none.
/// </summary>
internal class PanelGeometry
{
    private const double WidthPerFontPoint = 40;
    private const double MinFontSize = 8;
    private const double MinPanelWidth = 160;

    public double GetFontSize(double panelWidth)
    {
        var size = panelWidth / WidthPerFontPoint;
        return size < MinFontSize ? MinFontSize : size;
    }

    public bool IsFitWidth(double panelWidth)
    {
        return panelWidth >= MinPanelWidth;
    }
}
