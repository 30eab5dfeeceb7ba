/*
 * Registers the authenticated "archivefragments" request processor; every behavior comes from
 * SiteRequestProcessor.
 */
using Gardalor.ClientServer;

[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "archivefragments", RequestProcessorType = typeof(ArchiveFragmentsProcessor))]
class ArchiveFragmentsProcessor : SiteRequestProcessor
{

}
