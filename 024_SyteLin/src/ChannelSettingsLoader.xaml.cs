/*
 * Code-behind for a WPF user control; it only loads its XAML.
 */
using System.Windows.Controls;

public partial class ChannelSettingsLoaderControl : UserControl
{
    public ChannelSettingsLoaderControl()
    {
        InitializeComponent();
    }
}
