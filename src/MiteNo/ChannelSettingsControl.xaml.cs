using System.Windows.Controls;

namespace MiteNo
{
	/// <summary>
	/// Interaction logic for ChannelSettingsControl.xaml
	/// </summary>
	public partial class ChannelSettingsControl : UserControl
	{
		/// <summary>
		/// Settings panel for a channel; its layout comes from the XAML.
		/// </summary>
		public ChannelSettingsControl()
		{
			InitializeComponent();
		}
	}
}
