/*
 * Supplies an ExternalAlarmEndEvent as the event raised by the shared validation and sending logic
 * in ExternalAlarmProcessorBase.
 */
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Serialization;

using ConfigStorage.RequestProcessors.Storage;


public class ExternalAlarmEndProcessor : ExternalAlarmProcessorBase
{
    protected override RawEvent MakeEvent()
    {
        return new ExternalAlarmEndEvent();
    }

    public ExternalAlarmEndProcessor(ICommonConfigReader commonConfigReader, IVideoServerBehaviour videoserverBehaviour)
        : base(commonConfigReader, videoserverBehaviour)
    { }
}
