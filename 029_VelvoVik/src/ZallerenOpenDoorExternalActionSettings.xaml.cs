/*
 * Code-behind for the WPF control that the attribute registers as the settings editor for the
 * open-door external action.
 */
using System.Windows;
using System.Windows.Controls;
using CommonTools.Logging;
using Gardalor.GUI.Action_;
using Gardalor.Action_;
using VelvoVik.Settings.ExternalActionSettings;

[RegisterSettingsControl(typeof(ZallerenOpenDoorExternalAction))]
public partial class ZallerenOpenDoorActionSettingsView : UserControl
{
    public ZallerenOpenDoorActionSettingsView()
    {
        InitializeComponent();
    }
}
