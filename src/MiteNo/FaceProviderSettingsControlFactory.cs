/*
 * Supplies settings editors for the RusGuard sync: each CreateControl call builds a new
 * RusGuardSyncSettingsControl that shares the converter injected here.
 */
using Gardalor;
using GUISDK;
using System.Windows;

namespace MiteNo
{
    class FaceProviderSettingsControlFactory : Gardalor.ExternalSystemSync.IExternalSystemSettingsControlFactory
    {
        private readonly IJsonConverter _jsonConverter;

        public FaceProviderSettingsControlFactory(IJsonConverter jsonConverter)
        {
            _jsonConverter = jsonConverter;
        }

        public Gardalor.ExternalSystemSync.IExternalSystemSettingsControl CreateControl()
        {
            return new RusGuardSyncSettingsControl(_jsonConverter);
        }
    }
}
