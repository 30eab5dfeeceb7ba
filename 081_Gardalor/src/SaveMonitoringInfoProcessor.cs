/*
 * Registers "SaveMonitoringInfo" as a request that needs no authentication. The handler only
 * passes the common config reader to ProxyRequestProcessor.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

[RawRequestProcessorRegInfo(RequestProcessorType = typeof(SaveMonitoringInfoProcessor)
    , RequestName = "SaveMonitoringInfo", NeedAuth = false)]
class SaveMonitoringInfoProcessor : ProxyRequestProcessor
{
    public SaveMonitoringInfoProcessor(ICommonConfigReader commonConfigReader)
        : base(commonConfigReader)
    {

    }
}
