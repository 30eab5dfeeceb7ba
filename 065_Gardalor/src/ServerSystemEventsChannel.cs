/*
 * Delivers system events from every InfoChannel to this channel's subscribers and forwards events
 * raised here to servers through a SystemEventForwarder.
 */
using Gardalor.RealTimeFrameProviding;

public class ServerSystemEventsChannel : RealTimeSystemEventsChannel, IServerEventGenerator, IRealTimeSystemEventsChannel
{
	private readonly SystemEventForwarder _systemEventForwarder;

	public ServerSystemEventsChannel(IServerUrlRegistry serverUrlRegistry)
	{
		_systemEventForwarder = new SystemEventForwarder(serverUrlRegistry);
	}

	public void GenerateSystemEventOnServer(CoreEvent coreEvent)
	{
		_systemEventForwarder.GenerateSystemEventOnServer(coreEvent);
	}

	/// <summary>
	/// Applies the combined subscriber selection to every InfoChannel. On subscribe, the handler is
	/// removed before it is added, so repeated calls leave a single attachment; otherwise it is
	/// detached only once no subscribers remain.
	/// </summary>
	protected override void _NY9EDjcodRGVIjmJKoKNcuuZAmI(bool subscribe)
	{
		foreach (var infoChannel in InfoChannel.GetAll())
		{
			infoChannel.SetSelectedItems(SelectedItemsForAllSubscribers);
			if (subscribe)
			{
				//Требуются системные события, подпишемся на них.
				infoChannel.SystemEventCame -= InfoChannelOnSystemEventCame;
				infoChannel.SystemEventCame += InfoChannelOnSystemEventCame;
			}
			else if (SystemEventsSubscribersMap.Count == 0)
			{
				infoChannel.SystemEventCame -= InfoChannelOnSystemEventCame;
			}
		}
	}

	private void InfoChannelOnSystemEventCame(object sender, NewChannelEventEventArgs newChannelEventEventArgs)
	{
		DistributeSystemEvent(sender, newChannelEventEventArgs);
	}
}
