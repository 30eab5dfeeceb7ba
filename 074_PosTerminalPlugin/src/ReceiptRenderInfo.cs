using GUISDK.Helpers;

/// <summary>
/// One rendered receipt line with its own brush and text size.
/// </summary>
internal class ReceiptRenderInfo
{
	public string Text { get; set; }

	public System.Windows.Media.SolidColorBrush ColorBrush { get; set; }

	public int TextSize { get; set; }
}
