/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using GUISDK;

public partial class GeneralConnectionSettingsView: UserControl
{
	public GeneralConnectionSettingsView(){
		InitializeComponent();
	}
}
