/*
 * Adds no processing of its own: it hands the request to the base's dependent-request handling and
 * registers without authentication or license checks.
 */
namespace Gardalor.ClientServer
{
    [global::Gardalor.ClientServer.RawRequestProcessorRegInfo(NeedAuth=false,NeedLicense=false,RequestName="",RequestProcessorType=typeof(RawChannelStatisticRequestProcessor))]
    internal class RawChannelStatisticRequestProcessor : RequestProcessorBase
    {
        public override void ProcessRequest()
        {
            base.ProcessDependentRequest();
        }
    }
}
