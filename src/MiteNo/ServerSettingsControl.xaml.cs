using System.Windows;
using System.Windows.Controls;

namespace MiteNo
{
	/// <summary>
	/// Interaction logic for ServerSettingsControl.xaml
	/// </summary>
	public partial class ServerSettingsControl : UserControl
	{
		public ServerSettingsControl()
		{
			InitializeComponent();
		}
	}
}
