/*
 * WPF application class whose constructor loads its markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

public partial class PeopleCountingApp : Application {

	public PeopleCountingApp() {
		InitializeComponent();
	}
}
