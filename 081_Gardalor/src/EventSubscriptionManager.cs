/*
 * Ties a notification forwarder to this subscription's lifetime. Opening starts the host and then
 * subscribes the listener; closing disposes the forwarder before the host is closed.
 */
using System;
using System.Threading.Tasks;
using Gardalor.Config;

internal class EventSubscriptionManager : SubscriptionManagerBase
{
	private readonly EventNotificationForwarder _notificationForwarder;

	public EventSubscriptionManager(DateTime initialTerminationTimeUtc, IChannelsConfigReader channelsConfigReader, Uri eventConsumerUri, OnvifEventListener onvifEventsDistributor)
		: base(initialTerminationTimeUtc)
	{
		_notificationForwarder = new EventNotificationForwarder(channelsConfigReader, eventConsumerUri, onvifEventsDistributor);
	}

	public override Task OpenAsync(string address, string path)
	{
		Task openTask = base.OpenAsync(address, path);
		// Runs right after base.OpenAsync starts, without awaiting it, so the listener subscribes
		// while the host may still be opening.
		_notificationForwarder.Refresh();
		return openTask;
	}

	protected override Task CloseAsync()
	{
		_notificationForwarder.Dispose();
		return base.CloseAsync();
	}
}
