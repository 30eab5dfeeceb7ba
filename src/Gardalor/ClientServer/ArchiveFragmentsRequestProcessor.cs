/*
 * Registers a raw handler for the "archivefragments" request that needs authentication but no
 * license. It adds no behavior of its own and passes its three dependencies to its base.
 */
using Gardalor.Config.ConfigProviding;

namespace Gardalor.ClientServer
{
    [RawRequestProcessorRegInfo(NeedAuth = true, NeedLicense = false, RequestName = "archivefragments", RequestProcessorType = typeof(ArchiveFragmentsRequestProcessor))]
    class ArchiveFragmentsRequestProcessor : RawRequestProcessorBase
    {
        public ArchiveFragmentsRequestProcessor(PlatformServicesProvider platformServicesProvider,
            IServerSettingsCache serverSettingsCache, VideoServerProvider videoServerProvider)
            : base(platformServicesProvider, serverSettingsCache,videoServerProvider)
        {
        }
    }
}
