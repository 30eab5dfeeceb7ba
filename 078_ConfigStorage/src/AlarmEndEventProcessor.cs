/*
 * Raises the external alarm-end event on a channel through the shared alarm processing.
 */
using Gardalor.RealTimeFrameProviding;

public class AlarmEndEventProcessor : AlarmEventProcessorBase
{
	public AlarmEndEventProcessor(CommandContext commandContext)
		: base(commandContext)
	{
	}

	protected override RawEvent MakeEvent()
	{
		return new ExternalAlarmEndEvent();
	}
}
