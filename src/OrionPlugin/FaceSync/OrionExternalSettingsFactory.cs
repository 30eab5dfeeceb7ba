/*
 * The sync framework calls this factory to get a settings control, and each call builds a fresh
 * Orion connection settings view that shares the injected JSON converter.
 */
using Gardalor;
using Gardalor.ExternalSystemSync;
using OrionPlugin.FaceSync.Settings;

namespace OrionPlugin.FaceSync
{
    internal class OrionExternalSettingsFactory : IExternalSystemSettingsControlFactory
    {
        private readonly IJsonConverter _jsonConverter;

        public OrionExternalSettingsFactory(IJsonConverter jsonConverter)
        {
            _jsonConverter = jsonConverter;
        }

        public IExternalSystemSettingsControl CreateControl()
        {
            return new OrionConnectionSettingsView(_jsonConverter);
        }
    }
}
