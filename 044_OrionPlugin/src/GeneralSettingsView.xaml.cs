/*
 * Code-behind for the general settings view; it only loads its XAML.
 */
using System.Windows.Controls;

#nullable enable

internal partial class OrionGeneralSettingsView : UserControl
{
	public OrionGeneralSettingsView()
	{
		InitializeComponent();
	}
}
