/*
 * Settings user control tied to GateSendPlateInternalAction by attribute; its constructor only
 * loads the markup-defined layout.
 */
using System.Windows.Controls;
using Gardalor.GUI.Action_;
using GatePlugin;

[RegisterSettingsControl(typeof(GateSendPlateInternalAction))]
public partial class GateSettingsControl : UserControl
{
    public GateSettingsControl()
    {
        InitializeComponent();
    }
}
