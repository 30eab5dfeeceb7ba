using System.Windows.Controls;

public partial class ServerSettingsControl: UserControl
{
	/// <summary>
	/// Loads the markup for the server settings panel.
	/// </summary>
	public ServerSettingsControl()
	{
		this.InitializeComponent();
	}
}
