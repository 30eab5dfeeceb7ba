/*
 * Registers a processor for the authenticated "archivefragments" request. It adds no behaviour of
 * its own and passes both dependencies to the SiteRequestProcessor base.
 */
using Gardalor.ClientServer;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "archivefragments", RequestProcessorType = typeof(ArchiveFragmentsRequestProcessor))]
class ArchiveFragmentsRequestProcessor : SiteRequestProcessor
{
	public ArchiveFragmentsRequestProcessor(PlatformServicesProvider platformServicesProvider, IServerSettingsCache serverSettingsCache)
		: base(platformServicesProvider, serverSettingsCache){}
}
