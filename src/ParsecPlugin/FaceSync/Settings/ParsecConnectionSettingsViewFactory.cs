/*
 * Each CreateControl call builds a new, separate settings view, and every view gets the single
 * JSON converter this factory was given.
 */
using Gardalor;
using Gardalor.ExternalSystemSync;
using ParsecPlugin.Parsec;

namespace ParsecPlugin.FaceSync.Settings
{
    class ParsecConnectionSettingsViewFactory : IExternalSystemSettingsControlFactory
    {
        private readonly IJsonConverter _jsonConverter;

        public ParsecConnectionSettingsViewFactory(IJsonConverter jsonConverter)
        {
            _jsonConverter = jsonConverter;
        }

        public IExternalSystemSettingsControl CreateControl()
        {
            return new ParsecConnectionSettingsView(_jsonConverter);
        }
    }
}
