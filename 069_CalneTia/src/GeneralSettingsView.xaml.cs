/*
 * Code-behind for a WPF user control; the constructor only loads its layout.
 */
using System.Windows.Controls;

internal partial class GeneralSettingsView : UserControl
{
    public GeneralSettingsView()
    {
        InitializeComponent();
    }
}
