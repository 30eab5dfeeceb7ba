/*
 * Builds the license report for the plate recognition plugin identified by a fixed id. There are
 * three outcomes. If the plugin has no license controller, the report carries default info with
 * IsModuleInstalled false. If it has a controller without license info, the report carries default
 * info with IsKeyInstalled false. Otherwise the controller's info is returned with IsKeyInstalled
 * true. HasModuleLicense is taken separately from the server configuration in every case.
 */
using System;
using System.Linq;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Contracts;
using Gardalor.ConfigProviding;
using Gardalor.PluginsLicensing;

namespace Gardalor.ClientServer.PluginLicensing
{
    /// <summary>
    /// Обработчик запроса информации о лицензии ПО распознавания номеров, получает информацию о лицензиях на ПО распознавания номеров
    /// </summary>
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    public class PlateRecognitionLicenseInfoRequestProcessor : SingleObjectRequestProcessor<PlateRecognitionLicenseInfoRequest, PlateRecognitionLicenseInfo>
    {
        private static readonly Guid PlateRecognitionPluginId = new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9");

        private readonly IPluginLicenseControllersStorage _pluginLicenseControllersStorage;
        private readonly ISingleServerConfigReader _singleServerConfigReader;

        public PlateRecognitionLicenseInfoRequestProcessor(IPluginLicenseControllersStorage pluginLicenseControllersStorage, ISingleServerConfigReader singleServerConfigReader)
        {
            _pluginLicenseControllersStorage = pluginLicenseControllersStorage;
            _singleServerConfigReader = singleServerConfigReader;
        }

        protected override PlateRecognitionLicenseInfo ProcessAndGetResult(PlateRecognitionLicenseInfoRequest request)
        {
            IPluginLicenseController pluginLicenseController;
            bool moduleInstalled = _pluginLicenseControllersStorage.TryGetPluginLicenseController(PlateRecognitionPluginId, out pluginLicenseController);

            // Default info used by both failure outcomes: unknown license type, not temporary,
            // zero days left.
            var pluginLicenseInfo = new PlateRecognitionPluginLicenseInfo { LicenseType = PlateRecognitionLicenseType.Unknown, IsTemporaryKey = false, TimeLeftInDays = 0 };
            // Computed before branching so that each outcome reports it, whether or not the plugin
            // is present.
            bool moduleLicenseInstalled = CheckModuleLicense();
            
            if (!moduleInstalled)
            {
                //ничего не вернем в качестве информации о плагине
                return new PlateRecognitionLicenseInfo { PlateRecognitionPluginLicenseInfo = pluginLicenseInfo, IsModuleInstalled = false, HasModuleLicense = moduleLicenseInstalled, IsKeyInstalled = false };
            }

            PluginLicenseInfo pluginLicense;
            if (!pluginLicenseController.TryGetLicenseInfo(out pluginLicense))
            {
                //ничего не вернем в качестве информации о плагине
                return new PlateRecognitionLicenseInfo { PlateRecognitionPluginLicenseInfo = pluginLicenseInfo, IsModuleInstalled = true, HasModuleLicense = moduleLicenseInstalled, IsKeyInstalled = false };
            }
            
            // The cast throws InvalidCastException if the controller returns license info of
            // another PluginLicenseInfo subtype.
            return new PlateRecognitionLicenseInfo { PlateRecognitionPluginLicenseInfo = (PlateRecognitionPluginLicenseInfo) pluginLicense, IsModuleInstalled = true, HasModuleLicense = moduleLicenseInstalled, IsKeyInstalled = true };
        }

        private bool CheckModuleLicense()
        {
            // Only the first configured server is consulted, and First throws if the server list
            // is empty; for example, a limit of 0 channels gives false and a limit of 4 gives
            // true.
            return _singleServerConfigReader.TryGetSingleServerConfig().Config.Servers.First().LicParams.MaxPlateRecognChannels > 0;
        }
    }
}
