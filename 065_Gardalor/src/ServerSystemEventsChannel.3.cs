/*
 * Receives system events from every info channel and hands them to the base for distribution, and
 * passes outgoing server system events to a SystemEventSender.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Common;
using System.Runtime.CompilerServices;

public class ServerSystemEventsChannel : RealTimeSystemEventsChannel, ISystemEventSource, IRealTimeSystemEventsChannel
{
	private readonly SystemEventSender _systemEventSender;

	public ServerSystemEventsChannel()
	{
		this._systemEventSender = new SystemEventSender();
	}

	public void GenerateSystemEventOnServer(CoreEvent coreEvent)
	{
		this._systemEventSender.GenerateSystemEventOnServer(coreEvent);
	}

	/// <summary>
	/// Each info channel from _yslXHDLwisF9tjGmEvMGu2NII0d gets the current
	/// SelectedItemsForAllSubscribers. Subscribing re-adds the handler without duplicating it.
	/// Unsubscribing detaches it only once SystemEventsSubscribersMap is empty.
	/// </summary>
	protected override void _6iC2XG4Ksivp4sgW1K4MMMC37yB(bool subscribe)
	{
		foreach (InfoChannel infoChannel in InfoChannel._yslXHDLwisF9tjGmEvMGu2NII0d())
		{
			infoChannel._k7UtQXNqEBRcBtJCu1GkAvl9cXd(base.SelectedItemsForAllSubscribers);
			if (subscribe)
			{
				infoChannel.SystemEventCame -= this.InfoChannelOnSystemEventCame;
				infoChannel.SystemEventCame += this.InfoChannelOnSystemEventCame;
			}
			else if (base.SystemEventsSubscribersMap.Count == 0)
			{
				infoChannel.SystemEventCame -= this.InfoChannelOnSystemEventCame;
			}
		}
	}

	/// <summary>
	/// Passes the original info channel on as the sender.
	/// </summary>
	private void InfoChannelOnSystemEventCame(object sender, NewChannelEventEventArgs newChannelEventEventArgs)
	{
		base.DistributeSystemEvent(sender, newChannelEventEventArgs);
	}
}
