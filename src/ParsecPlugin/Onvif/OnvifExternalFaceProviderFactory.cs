/*
 * Creates an external face provider. It deserializes the JSON settings string into ParsecSettings
 * with the injected converter, then awaits the Parsec synchronization module's Create with those
 * settings and the synchronization id. That module is returned as the connection.
 */
using Gardalor;
using Gardalor.ExternalSystemSync;
using ParsecPlugin.FaceSync.Settings;
using System;
using System.Threading.Tasks;

namespace ParsecPlugin.Onvif
{
    internal class OnvifExternalFaceProviderFactory : IExternalFaceProviderFactory
    {
        private readonly IJsonConverter _jsonConverter;

        public OnvifExternalFaceProviderFactory(IJsonConverter jsonConverter)
        {
            _jsonConverter = jsonConverter;
        }

        public async Task<IExternalFaceProvider> CreateConnectionAsync(string settingsJsonString, Guid synchronizationId)
        {
            var parsecSettings = _jsonConverter.DeserializeObj<ParsecSettings>(settingsJsonString);
            var connection = await FaceSync.ParsecSynchronizationModule.Create(parsecSettings, synchronizationId);
            return connection;
        }
    }
}
