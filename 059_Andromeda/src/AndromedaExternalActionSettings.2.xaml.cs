/*
 * Declares a WPF user control whose attribute links it to the AndromedaExternalAction type; its
 * visual layout comes from the paired XAML file.
 */
using System.Windows;
using System.Windows.Controls;
using Gardalor.GUI.Action_;
using Andromeda;

/// <summary>
/// Interaction logic for AndromedaExternalActionSettings.xaml
/// </summary>
[RegisterSettingsControl(typeof(AndromedaExternalAction))]
public partial class AndromedaSettingsControl : UserControl
{
    public AndromedaSettingsControl()
    {
        // Loads the XAML-defined layout, without which the control has no content.
        InitializeComponent();
    }
}
