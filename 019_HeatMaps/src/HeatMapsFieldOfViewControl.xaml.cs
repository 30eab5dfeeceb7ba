/*
 * Binds the field of view settings control to the given view model.
 */
using System.Windows.Controls;
using GUISDK;

public partial class HeatMapsFieldOfViewSettingsControl
{
    public HeatMapsFieldOfViewSettingsControl(HeatMaps.GUI.HeatMapsFieldOfViewViewModel o)
    {
        InitializeComponent();
        DataContext = o;
    }
}
