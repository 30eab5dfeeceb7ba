/*
 * Code-behind for a WPF user control; it only loads its XAML.
 */
using System.Windows.Controls;

public partial class ServerSettingsControl : UserControl
{
    public ServerSettingsControl()
    {
        InitializeComponent();
    }
}
