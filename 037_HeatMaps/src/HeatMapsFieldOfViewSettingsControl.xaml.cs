/*
 * Builds the control's XAML content and binds it to the supplied view model.
 */
using HeatMaps.GUI;

public partial class HeatMapsFieldOfViewSettingsControl
{
    public HeatMapsFieldOfViewSettingsControl(HeatMapsFieldOfViewViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
