/*
 * Forwards events raised by an OnvifEventListener to one remote consumer as SOAP Notify messages.
 * The constructor attaches the handler and builds the message builder and sending client. Refresh
 * asks the listener to subscribe. Dispose detaches the handler, unsubscribes, and closes the
 * client.
 */
using System;
using Gardalor.ClientServer.Onvif.ServiceReferences.Event;
using Gardalor.ClientServer.Onvif.ServiceImplementations.Events.BaseNotification;
using Gardalor.Config;

internal class EventNotificationForwarder : IDisposable
{
	private readonly OnvifEventListener _eventListener;

	private readonly NotificationSendingClient _notificationClient;

	private readonly OnvifNotificationBuilder _notificationBuilder;
	/// <summary>
	/// Set on the first Dispose call so that later calls do nothing.
	/// </summary>
	private volatile bool _disposed;

	public EventNotificationForwarder(IChannelsConfigReader channelsConfigReader, Uri eventConsumerUri, OnvifEventListener onvifEventsDistributor)
	{
		_eventListener = onvifEventsDistributor;
		_eventListener.OnvifEventReceived += OnOnvifEventReceived;
		_notificationBuilder = new OnvifNotificationBuilder(channelsConfigReader);
		_notificationClient = new NotificationSendingClient(eventConsumerUri);
		// Turns off the Expect: 100-continue handshake for this consumer's endpoint, so a request
		// body is sent without first waiting for an interim reply.
		global::System.Net.ServicePointManager.FindServicePoint(eventConsumerUri).Expect100Continue = false;
	}

	public void Dispose()
	{
		if (!_disposed)
		{
			_disposed = true;
			_eventListener.OnvifEventReceived -= OnOnvifEventReceived;
			_eventListener.Unsubscribe();
			// Close can throw on a faulted channel, so Abort is used instead to release it.
			try
			{
				_notificationClient.Close();
			}
			catch
			{
				_notificationClient.Abort();
			}
		}
	}

	public void Refresh()
	{
		_eventListener.Subscribe();
	}

	/// <summary>
	/// Because the handler is async void, any exception it let escape could not be observed by the
	/// caller, so every failure in building or sending is caught and logged.
	/// </summary>
	private async void OnOnvifEventReceived(object sender, OnvifEventReceivedEventArgs e)
	{
		try
		{
			NotificationMessageHolderType notificationMessageHolderType = _notificationBuilder.CreateNotificationMessage(e.OnvifEvent);
			Notify notify = new Notify();
			notify.NotificationMessage = new NotificationMessageHolderType[] { notificationMessageHolderType };
			// Notify1 wraps the Notify body as the request type that NotifyAsync takes.
			Notify1 notify2 = new Notify1(notify);
			await _notificationClient.NotifyAsync(notify2);
		}
		catch (Exception ex)
		{
			string message = string.Format("Can't send ONVIF event notification to {0}", _notificationClient.Endpoint.Address);
			ServerErrorLog.LogInfoWithException(ex, message);
		}
	}
}
