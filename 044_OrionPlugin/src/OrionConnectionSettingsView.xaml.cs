/*
 * Settings editor view that keeps its state in a view model held as DataContext. The host loads
 * settings into it from a JSON string and reads them back as JSON, both through the injected
 * converter.
 */
using System.Windows.Controls;
using Gardalor;
using Gardalor.ExternalSystemSync;
using OrionPlugin.FaceSync.Settings;

internal partial class OrionConnectionSettingsView : UserControl, IExternalSystemSettingsControl
{
    private readonly IJsonConverter _jsonConverter;

    public OrionConnectionSettingsView(IJsonConverter jsonConverter)
    {
        _jsonConverter = jsonConverter;
        InitializeComponent();
        var groupingRule = new OrionSettings();
        DataContext = new OrionConnectionSettingsViewModel(groupingRule);
    }

    public void SetInitialSettings(string settingsJsonString)
    {
        // A null deserialization result falls back to default settings. The view model is replaced
        // rather than updated.
        var rule = _jsonConverter.DeserializeObj<OrionSettings>(settingsJsonString) ?? new OrionSettings();
        DataContext = new OrionConnectionSettingsViewModel(rule);
    }

    public string GetSettingsJsonString()
    {
        // Relies on DataContext still holding the view model set by the constructor or by
        // SetInitialSettings.
        var rule = ((OrionConnectionSettingsViewModel)DataContext).ToSettings();
        return _jsonConverter.SerializeObj(rule);
    }
}
