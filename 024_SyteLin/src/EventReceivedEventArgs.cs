/*
 * Carries one received log message to EventReceived handlers; the message is set only in the
 * constructor.
 */
using System;

internal class EventReceivedEventArgs: EventArgs
{
	private LogMessage message;

	public EventReceivedEventArgs(LogMessage message)
	{
		this.Message = message;
	}

	public LogMessage Message
	{
		get
		{
			return this.message;
		}
		private set
		{
			this.message = value;
		}
	}
}
