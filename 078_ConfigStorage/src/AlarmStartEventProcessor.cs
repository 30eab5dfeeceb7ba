/*
 * Raises the external alarm-start event on a channel through the shared alarm processing.
 */
using Gardalor.RealTimeFrameProviding;

public class AlarmStartEventProcessor : AlarmEventProcessorBase
{
	public AlarmStartEventProcessor(CommandContext commandContext)
		: base(commandContext)
	{
	}

	protected override RawEvent MakeEvent()
	{
		return new ExternalAlarmStartEvent();
	}
}
