/*
 * A WPF settings control that edits Parsec connection settings through a ParsecSettingsViewModel
 * held as its DataContext. The constructor starts it from default settings. SetInitialSettings
 * swaps in a view model built from deserialized JSON, and GetSettingsJsonString reads the current
 * view model back into settings and serializes them with the same injected converter.
 */
using System.Windows.Controls;
using Gardalor;
using Gardalor.ExternalSystemSync;
using ParsecPlugin.Parsec;
using ParsecPlugin.FaceSync.Settings;

namespace ParsecPlugin.FaceSync.Settings
{
    /// <summary>
    /// Interaction logic for ParsecConnectionSettingsView.xaml
    /// </summary>
    partial class ParsecConnectionSettingsView : UserControl, IExternalSystemSettingsControl
    {
        private readonly IJsonConverter _jsonConverter;

        public ParsecConnectionSettingsView(IJsonConverter jsonConverter)
        {
            _jsonConverter = jsonConverter;
            InitializeComponent();

            var settings = new ParsecSettings();
            DataContext = new ParsecSettingsViewModel(settings);
        }

        public void SetInitialSettings(string settingsJsonString)
        {
            // When the converter returns null, the control falls back to default settings rather
            // than keeping whatever view model it already had.
            var initialParsecSettings =
                _jsonConverter.DeserializeObj<ParsecSettings>(settingsJsonString) ?? new ParsecSettings();
            DataContext = new ParsecSettingsViewModel(initialParsecSettings);
        }

        public string GetSettingsJsonString()
        {
            // The cast requires DataContext to still be a ParsecSettingsViewModel; any other value
            // throws InvalidCastException.
            var parsecSettings = ((ParsecSettingsViewModel)DataContext).GetSettings();
            return _jsonConverter.SerializeObj(parsecSettings);
        }
    }
}
