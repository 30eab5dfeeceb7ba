/*
 * Code-behind for the settings control that RegisterSettingsControl links to
 * ZallerenOpenDoorExternalAction; all it does is load its XAML.
 */
using System.Windows.Controls;
using Gardalor.GUI.Action_;
using VelvoVik.Settings.ExternalActionSettings;

/// <summary>
/// Interaction logic for ZallerenOpenDoorActionSettings.xaml
/// </summary>
[RegisterSettingsControl(typeof(ZallerenOpenDoorExternalAction))]
public partial class ZallerenOpenDoorActionSettingsView : UserControl
{
    public ZallerenOpenDoorActionSettingsView()
    {
        InitializeComponent();
    }
}
