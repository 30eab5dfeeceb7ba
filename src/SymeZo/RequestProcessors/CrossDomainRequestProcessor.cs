/*
 * Serves the crossdomain.xml policy without authentication, taking all behavior from
 * CrossDomainPolicyProcessor and adding only its registration.
 */
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Common;
using CommonHttpRequestProcessor = CrossDomainPolicyProcessor;

namespace SymeZo.RequestProcessors
{
    [RawRequestProcessorRegInfo(RequestName = "crossdomain.xml", NeedAuth = false, RequestProcessorType = typeof(CrossDomainRequestProcessor))]
    internal class CrossDomainRequestProcessor : CommonHttpRequestProcessor
    {
    }
}
