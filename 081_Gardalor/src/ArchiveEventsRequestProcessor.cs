/*
 * Registers a raw request processor under the name "archiveevents" that requires authentication.
 * It adds no behaviour of its own, so all handling comes from RawRequestProcessorBase.
 */
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.Config.ConfigProviding;
using Gardalor.ClientServer.Dto;
using Gardalor.Tools.RawRequest;

[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "archiveevents", RequestProcessorType = typeof(ArchiveEventsRequestProcessor))]
class ArchiveEventsRequestProcessor : RawRequestProcessorBase
{
    /// <summary>
    /// The three services are handed unchanged to the base constructor by parameter name, which
    /// keeps the order of arguments irrelevant.
    /// </summary>
    public ArchiveEventsRequestProcessor(PlatformServicesProvider platformServicesProvider, IServerSettingsCache serverSettingsCache,
        VideoServerProvider videoServerProvider) : base(platformServicesProvider: platformServicesProvider,
                                                        serverSettingsCache: serverSettingsCache,
                                                        videoServerProvider: videoServerProvider)
    { }
}
