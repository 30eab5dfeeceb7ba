/*
 * Settings control that edits Orion connection settings as JSON. SetInitialSettings deserializes
 * the stored JSON into a fresh view model, and GetSettingsJsonString serializes the view model's
 * current values back to JSON.
 */
using System.Windows.Controls;
using Gardalor;
using Gardalor.ExternalSystemSync;
using OrionPlugin.FaceSync.Settings;

namespace OrionPlugin.FaceSync.Settings
{
    internal partial class OrionConnectionSettingsView : UserControl, IExternalSystemSettingsControl
    {
        private readonly IJsonConverter _jsonConverter;

        public OrionConnectionSettingsView(IJsonConverter jsonConverter)
        {
            _jsonConverter = jsonConverter;

            InitializeComponent();

            // Defaults are bound here so the view has a usable DataContext even if
            // SetInitialSettings is never called.
            OrionSettings orionSettings =
                new OrionSettings();

            DataContext =
                new OrionConnectionSettingsViewModel(orionSettings);
        }

        public void SetInitialSettings(string settingsJsonString)
        {
            // A null deserialization result falls back to default settings, so the view is never
            // left unbound.
            OrionSettings orionSettings =
                _jsonConverter.DeserializeObj<OrionSettings>(settingsJsonString) ??
                new OrionSettings();

            DataContext =
                new OrionConnectionSettingsViewModel(orionSettings);
        }

        public string GetSettingsJsonString()
        {
            // The cast assumes DataContext still holds the view model that this class assigned.
            OrionConnectionSettingsViewModel viewModel =
                (OrionConnectionSettingsViewModel)DataContext;

            OrionSettings orionSettings = viewModel.CreateOrionSettings();

            string json = _jsonConverter.SerializeObj(orionSettings);
            return json;
        }
    }
}
