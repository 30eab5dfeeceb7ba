using System.Windows;
using System.Windows.Controls;

namespace MiteNo
{
	/// <summary>
	/// Interaction logic for ChannelSettingsLoader.xaml
	/// </summary>
	public partial class ChannelSettingsLoader : UserControl
	{
		public ChannelSettingsLoader()
		{
			InitializeComponent();
		}
	}
}
