/*
 * Settings editor for field-of-view heat-map pictures. One view model is built from the given
 * render parameters and is shared by every control SettingsControl creates and by CurrentSettings.
 */
using System.Windows;
using Gardalor.Plans;
using HeatMaps.GUI;

public class HeatMapSettingsEditor : ICameraFieldOfViewPictureSettingsEditor
{
    readonly HeatMapsFieldOfViewViewModel _heatmapsFieldOfViewViewModel;

    public HeatMapSettingsEditor(ImageRenderParameters o)
    {
        _heatmapsFieldOfViewViewModel = new HeatMapsFieldOfViewViewModel(o);
    }

    public FrameworkElement SettingsControl => new HeatMapsFieldOfViewSettingsControl(_heatmapsFieldOfViewViewModel);
    public IGetCameraFieldOfViewPictureParameters CurrentSettings => _heatmapsFieldOfViewViewModel.Settings;
}
