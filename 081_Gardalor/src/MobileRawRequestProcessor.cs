/*
 * Registers the raw request name "mobile", needing no auth or license, and reuses all of the base
 * gateway processor's behaviour; the constructor only forwards its dependencies.
 */
using Gardalor.ClientServer;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfoAttribute(NeedAuth = false, NeedLicense = false, RequestName = "mobile", RequestProcessorType = typeof (MobileRawRequestProcessor))]
class MobileRawRequestProcessor : RawRequestProcessorBase {
    public MobileRawRequestProcessor(PlatformServicesProvider platformServicesProvider, IServerSettingsCache serverSettingsCache, VideoServerProvider videoServerProvider) : base(platformServicesProvider, serverSettingsCache, videoServerProvider) {
    }
}
