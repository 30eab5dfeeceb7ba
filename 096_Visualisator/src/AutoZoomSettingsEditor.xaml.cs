/*
 * Code-behind for the settings window; the constructor only loads the window's markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GUISDK;
using Color = Gardalor.Analysis.Color;

/// <summary>
/// Interaction logic for AutoZoomSettingsEditor.xaml
/// </summary>
public partial class AutoZoomSettingsEditor : Window
{
    public AutoZoomSettingsEditor()
    {
        InitializeComponent();
    }
}
