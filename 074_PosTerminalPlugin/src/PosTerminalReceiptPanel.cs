internal partial class PosTerminalReceiptPanel
{
	public PosTerminalReceiptPanel()
	{
		// Loads the panel's layout from its compiled XAML resource.
		InitializeComponent();
	}
}
