/*
 * Passes log messages by type: all of them when AllowAllEvents is set, otherwise those whose main
 * type or subtype code is listed.
 */
using System.Linq;
using MiteNo;

internal class MessageTypeFilter: IEventFilter
{

	private readonly MsgTypeFilterSettings settings;

	public MessageTypeFilter(MsgTypeFilterSettings settings)
	{
		this.settings = settings;
	}

	public bool IsAllowed(LogMessage message)
	{
		if (this.settings.AllowAllEvents)
		{
			return true;
		}
		// Both enum values are compared as ints, and a match in either list is enough.
		if (this.settings.AllowedLogMsgTypes.Contains((int)message.LogMessageType))
		{
			return true;
		}
		if (this.settings.AllowedMsgSubTypes.Contains((int)message.LogMessageSubType))
		{
			return true;
		}
		return false;
	}
}
