using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

[RawRequestProcessorRegInfo(RequestProcessorType = typeof(SaveMonitoringServersProcessor)
    , RequestName = "SaveMonitoringServers", NeedAuth = false)]
class SaveMonitoringServersProcessor : BaseArchiveServerRawRequestProcessor
{
    public SaveMonitoringServersProcessor(ICommonConfigReader commonConfigReader) 
        : base(commonConfigReader)
    {
    }
}
