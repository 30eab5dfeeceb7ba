/*
 * A WPF user control whose whole layout comes from its XAML markup.
 */
using System.Windows.Controls;

public partial class ChannelSettingsLoader: UserControl
{
	public ChannelSettingsLoader()
	{
		this.InitializeComponent();
	}
}
