/*
 * Settings editor for face visualization: the constructor wraps the given parameters in a view
 * model, sets which age, gender and emotion options are available, and binds it. Save or cancel
 * from the view model closes the enclosing styled window.
 */
namespace FaceRecognition.Client.Visualizing;
using GUISDK.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for FaceViewerSettings.xaml
/// </summary>
internal partial class FaceViewerSettings : UserControl
{
    public FaceViewerSettings(FaceVisualizerParams faceVisualizerParams, bool isAgeAvailable = false, bool isGenderAvailable = false, bool isEmotionAvailable = false)
    {
        InitializeComponent();

        var vm = new FaceViewerSettingsVm(faceVisualizerParams);
        vm.SettingsSaved += OnSettingsSaved;
        vm.SettingsCanceled += OnSettingsCanceled;
        vm.IsAgeAvailable = isAgeAvailable;
        vm.IsGenderAvailable = isGenderAvailable;
        vm.IsEmotionAvailable = isEmotionAvailable;
        DataContext = vm;
    }

    public event Action<FaceVisualizerParams> SettingsSaved;
    private void OnSettingsSaved(FaceVisualizerParams newSettings)
    {
        // Saved parameters reach subscribers before the window closes.
        SettingsSaved?.Invoke(newSettings);
        // If no McStyledWindow ancestor is found, nothing is closed.
        AncestorHelper.FindAncestor<Gardalor.GUI.McStyledWindow>(this)?.Close();
    }

    private void OnSettingsCanceled()
    {
        AncestorHelper.FindAncestor<Gardalor.GUI.McStyledWindow>(this)?.Close();
    }
}
