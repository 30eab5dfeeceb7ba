/*
 * Registers "SaveMonitoringServers" as a request that needs no authentication. The handler adds
 * nothing beyond passing the common config reader to ProxyRequestProcessor.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

[RawRequestProcessorRegInfo(RequestProcessorType = typeof(SaveMonitoringServersProcessor)
    , RequestName = "SaveMonitoringServers", NeedAuth = false)]
class SaveMonitoringServersProcessor : ProxyRequestProcessor
{
    public SaveMonitoringServersProcessor(ICommonConfigReader commonConfigReader) 
        : base(commonConfigReader)
    {
    }
}
