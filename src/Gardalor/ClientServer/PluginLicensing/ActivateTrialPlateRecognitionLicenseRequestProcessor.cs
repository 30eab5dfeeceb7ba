/*
 * Handles a request to activate a trial plate-recognition license. The activation itself runs in
 * the validation step, which looks up the license controller by a fixed id and asks it to activate
 * the requested license type. A missing controller or a failed activation is returned as a
 * LicenseControllerException. A null result means success, so the processing step has nothing left
 * to do.
 */
using System;
using Gardalor.PluginsLicensing;

namespace Gardalor.ClientServer.PluginLicensing
{
    // ReSharper disable once InconsistentNaming
    [RequestProcessorRegInfo(
        NeedAuth = true,
        NeedConfig = true,
        NeedLicense = true,
        NeedSameVersion = false)]
    public class ActivateTrialPlateRecognitionLicenseRequestProcessor : RequestProcessor<ActivateTrialPlateRecognitionLicenseRequest>
    {
        private readonly IPluginLicenseControllersStorage _pluginLicenseControllersStorage;

        public ActivateTrialPlateRecognitionLicenseRequestProcessor(
            IPluginLicenseControllersStorage pluginLicenseControllersStorage)
        {
            _pluginLicenseControllersStorage = pluginLicenseControllersStorage;
        }

        protected override Exception _ValidateRequestSafe(ActivateTrialPlateRecognitionLicenseRequest request)
        {
            IPluginLicenseController licenseController;
            var licenseControllerId = new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9");
            if (!_pluginLicenseControllersStorage.TryGetPluginLicenseController(licenseControllerId, out licenseController))
                return new LicenseControllerException("License controller for plate recognition was not registered");

            var pluginLicenseInfo = new PlateRecognitionPluginLicenseInfo {LicenseType = request.LicenseType};
            try
            {
                licenseController.ActivateLicense(pluginLicenseInfo);
            }
            catch (Exception ex)
            {
                // The caught exception is kept as the inner exception.
                return new LicenseControllerException("Error during activation license", ex);
            }

            return null;
        }

        /// <summary>
        /// Empty, because validation has already activated the license.
        /// </summary>
        protected override void ProcessRequestInternal(ActivateTrialPlateRecognitionLicenseRequest request)
        {
        }
    }
}
