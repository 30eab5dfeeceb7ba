/// <summary>
/// The plate panel's sizes as its list (PlateRecognitionViewModel) reads them; CarViewerPanel computes them under
/// other names.
/// </summary>
internal interface DisplaySettings
{
    bool ShowAdditionalInfo { get; }

    double ItemWidth { get; }

    double ItemHeight { get; }

    double AdditionalInfoWidth { get; }

    int ItemCount { get; }
}

internal partial class CarViewerPanel
{
    public bool ShowAdditionalInfo => AllowsResize();

    public double ItemWidth => GetPanelWidth();

    public double ItemHeight => GetColumnWidth();

    public double AdditionalInfoWidth => GetItemHalfWidth();

    public int ItemCount => ComputeColumnCount();
}
