/*
 * Registers an empty processor for "favicon.ico" that needs no authentication or licence.
 */
using Gardalor.ClientServer;

[RawRequestProcessorRegInfo(NeedAuth = false, NeedLicense = false, RequestName = "favicon.ico", RequestProcessorType = typeof(FaviconRequestProcessor))]
class FaviconRequestProcessor : RequestProcessorBase
{
}
