using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

[RawRequestProcessorRegInfo(RequestProcessorType = typeof(SaveMonitoringInfoProcessor)
    , RequestName = "SaveMonitoringInfo", NeedAuth = false)]
class SaveMonitoringInfoProcessor : BaseArchiveServerRawRequestProcessor
{
    public SaveMonitoringInfoProcessor(ICommonConfigReader commonConfigReader)
        : base(commonConfigReader)
    {

    }
}
