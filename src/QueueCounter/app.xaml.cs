/*
 * Application entry class; its constructor loads the XAML-defined components.
 */
namespace QueueCounter
{
	public partial class MainApplication : System.Windows.Application
	{
		public MainApplication()
		{
			InitializeComponent();
		}
	}
}
