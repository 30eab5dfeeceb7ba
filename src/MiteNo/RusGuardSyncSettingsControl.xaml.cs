/*
 * Settings editor that binds its XAML view to a RusGuardGeneralSettings object held in
 * DataContext. It loads that object from JSON and serializes it back on request.
 */
using Gardalor;
using Gardalor.ExternalSystemSync;
using System.Windows;
using System.Windows.Controls;

namespace MiteNo
{
    public partial class RusGuardSyncSettingsControl : Gardalor.ExternalSystemSync.IExternalSystemSettingsControl
    {
        private readonly IJsonConverter _jsonConverter;

        public RusGuardSyncSettingsControl(IJsonConverter jsonConverter)
        {
            _jsonConverter = jsonConverter;
            InitializeComponent();

            // Defaults are assigned so the bindings have an object before SetInitialSettings runs.
            DataContext = new RusGuardGeneralSettings();
        }

        public void SetInitialSettings(string settingsJsonString)
        {
            var settings = _jsonConverter.DeserializeObj<RusGuardGeneralSettings>(settingsJsonString);
            // A null deserialization result falls back to defaults, keeping DataContext non-null
            // for the cast in GetSettingsJsonString.
            DataContext = settings ?? new RusGuardGeneralSettings();
        }

        public string GetSettingsJsonString()
        {
            // The direct cast relies on DataContext only ever being set to a
            // RusGuardGeneralSettings by this class.
            var settings = (RusGuardGeneralSettings)DataContext;
            return _jsonConverter.SerializeObj(settings);
        }
    }
}
