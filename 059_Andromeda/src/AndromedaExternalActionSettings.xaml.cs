#pragma warning disable CS1591
/// <summary>
/// Interaction logic for AndromedaSettingsControl.
/// </summary>
[Gardalor.GUI.Action_.RegisterSettingsControl(typeof(Andromeda.AndromedaExternalAction))]
public partial class AndromedaSettingsControl
{
    public AndromedaSettingsControl()
    {
        InitializeComponent();
    }
}
#pragma warning restore CS1591
