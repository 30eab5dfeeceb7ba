/*
 * Runs the WPF application object, loading the markup defined for it in its constructor.
 */
using System.Windows;

public partial class RusGuardApplication : Application
{
	public RusGuardApplication()
	{
		this.InitializeComponent();
	}
}
