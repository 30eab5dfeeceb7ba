/*
 * Creates a face provider from a JSON settings string: the injected converter deserializes it into
 * OrionSettings, then OrionFaceProvider.CreateAsync builds a provider bound to the given
 * synchronization id.
 */
using Gardalor;
using Gardalor.ExternalSystemSync;
using OrionPlugin.FaceSync.Settings;
using System;
using System.Threading.Tasks;

namespace OrionPlugin.FaceSync
{
    internal class OrionFaceProviderFactory : IExternalFaceProviderFactory
    {
        private readonly IJsonConverter _jsonConverter;

        public OrionFaceProviderFactory(IJsonConverter jsonConverter)
        {
            _jsonConverter = jsonConverter;
        }

        public async Task<IExternalFaceProvider> CreateConnectionAsync(string settingsJsonString, Guid synchronizationId)
        {
            var settings = _jsonConverter.DeserializeObj<Settings.OrionSettings>(settingsJsonString);
            // Any exception from the asynchronous creation surfaces here through the await.
            var result = await OrionFaceProvider.CreateAsync(settings, synchronizationId);
            return result;
        }
    }
}
