/*
 * Builds a face provider for one synchronization from its JSON settings string. The string is
 * deserialized into OrionSettings through the injected converter. The settings and the
 * synchronization id then go to FaceSyncProvider's async factory, and its result is returned
 * unchanged.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ExternalSystemSync;
using OrionPlugin.FaceSync.Provider;
using OrionPlugin.FaceSync.Settings;

// ReSharper disable CheckNamespace
namespace OrionPlugin.GUI
{
    class OrionModuleExternalFaceProviderFactory : IExternalFaceProviderFactory
    {
        /// <summary>
        /// The injected converter is the only state the factory keeps.
        /// </summary>
        private readonly IJsonConverter _jsonConverter;

        public OrionModuleExternalFaceProviderFactory(IJsonConverter jsonConverter)
        {
            _jsonConverter = jsonConverter;
        }

        public async Task<IExternalFaceProvider> CreateConnectionAsync(string settingsJsonString, System.Guid synchronizationId)
        {
            var orionSettings = _jsonConverter.DeserializeObj<OrionSettings>(settingsJsonString);
            var provider = await FaceSyncProvider.CreateConnectionAsync(orionSettings, synchronizationId);
            return provider;
        }
    }
}
