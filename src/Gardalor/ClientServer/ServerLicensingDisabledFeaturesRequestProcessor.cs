using Gardalor.Config;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// Процессор запроса отключенных возможностей лицензии на сервере
    /// </summary>
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = false, NeedSameVersion = false)]
    public class ServerLicensingDisabledFeaturesRequestProcessor : SingleObjectRequestProcessor<ServerLicensingDisabledFeaturesRequest, ServerLicensingDisabledFeatures>
    {
        private readonly PlatformServicesProvider _platformServicesProvider;

        /// <summary>
        /// Создать процессор запроса отключенных возможностей лицензии на сервере
        /// </summary>
        public ServerLicensingDisabledFeaturesRequestProcessor(PlatformServicesProvider platformServicesProvider)
        {
            _platformServicesProvider = platformServicesProvider;
        }

        /// <summary>
        /// Обработать запрос
        /// </summary>
        /// <param name="serverLicensingDisabledFeaturesRequest">Запрос</param>
        /// <returns>Ответ на запрос</returns>
        protected override ServerLicensingDisabledFeatures ProcessAndGetResult(ServerLicensingDisabledFeaturesRequest serverLicensingDisabledFeaturesRequest)
        {
            // Reads the licence on every request, so the answer reflects the licence currently
            // loaded.
            return new ServerLicensingDisabledFeatures(new ServerPlatformDisabledModules(_platformServicesProvider.GetSoftwareLicense().PlatformInformation.PlatformDisabledFeatures));
        }
    }
}
