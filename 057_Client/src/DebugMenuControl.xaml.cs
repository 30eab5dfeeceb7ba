/*
 * WPF control built from its XAML; the visualiser's debug menu hosts it.
 */
using System.Windows.Controls;

internal partial class DebugMenuControl : UserControl
{
    public DebugMenuControl()
    {
        InitializeComponent();
    }
}
