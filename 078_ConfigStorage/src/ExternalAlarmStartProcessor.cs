/*
 * Supplies an ExternalAlarmStartEvent as the event raised by the shared validation and sending
 * logic in ExternalAlarmProcessorBase.
 */
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Serialization;

using ConfigStorage.RequestProcessors.Storage;

public class ExternalAlarmStartProcessor : ExternalAlarmProcessorBase
{
    protected override RawEvent MakeEvent()
    {
        return new ExternalAlarmStartEvent();
    }

    public ExternalAlarmStartProcessor(ICommonConfigReader commonConfigReader, IVideoServerBehaviour videoserverBehaviour)
        : base(commonConfigReader, videoserverBehaviour)
    { }
}
