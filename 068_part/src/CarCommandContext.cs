using AutoVPRSPlugin;
using CommonTools.DataQueue;

/// <summary>
/// What a car command's executor works with: the car records and groups, the barrier's command queue, and whether
/// commands are refused (the channel's command service stopped) or the barrier is under manual control.
/// </summary>
abstract class CarCommandContext
{
    public abstract bool IsCancelled { get; set; }
    public abstract ICarDataGateway CarRecordProvider { get; }
    public abstract bool IsManualControl { get; }
    public abstract IQueueWriter<CmdBarrierEvent> BarrierEventWriter { get; }
}
