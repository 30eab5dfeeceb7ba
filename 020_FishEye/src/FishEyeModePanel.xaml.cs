using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for FishEyeModePanel.xaml
/// </summary>
internal partial class FishEyeModePanel : UserControl
{
    /// <summary>
    /// Loads the markup-defined layout.
    /// </summary>
    public FishEyeModePanel()
    {
        InitializeComponent();
    }
}
