/*
 * Serves an ONVIF pull-point subscription through a WCF host that exposes both the pull-point and
 * subscription-manager contracts. Each PullMessages call takes a single-slot semaphore and may
 * push the inherited termination timer later. It then awaits a batch from an event queue fed by
 * the listener and converts each event into a notification message. Closing disposes the queue,
 * waits briefly for a running pull, then defers to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceModel;
using Gardalor.Config;
using Gardalor.ClientServer.Onvif.ServiceReferences.Event;
using UnableToGetMessagesFaultType = Gardalor.ClientServer.Onvif.ServiceReferences.Event.docs.oasisopen.org.wsn.b2.UnableToGetMessagesFaultType;

class OnvifPullPointSubscription : SubscriptionManagerBase, IPullPointSubscription
{
	private readonly OnvifNotificationBuilder _notificationMessagesCreator;
	private readonly EventQueue _bufferedEventsProvider;

	private readonly SemaphoreSlim _pullMessagesSemaphore = new SemaphoreSlim(initialCount: 1, maxCount: 1);

	public OnvifPullPointSubscription(DateTime initialTerminationTimeUtc,
		IChannelsConfigReader channelsConfigReader, OnvifEventListener onvifCompatibleEventsDistributor)
		: base(initialTerminationTimeUtc)
	{
		_notificationMessagesCreator = new OnvifNotificationBuilder(channelsConfigReader);
		_bufferedEventsProvider = EventQueue.Create(onvifCompatibleEventsDistributor);
	}

	async Task<PullMessagesResponse> IPullPointSubscription.PullMessagesAsync(PullMessagesRequest request)
	{
		// This check runs before the semaphore is taken, so a request without a timeout never
		// occupies the slot.
		if (string.IsNullOrEmpty(request.Timeout))
			throw new ArgumentException("Pull messages timeout required");

		// NOTE. Одновременно может выполняться только один PullMessages
		if (!_pullMessagesSemaphore.Wait(TimeSpan.Zero))
			throw new FaultException<UnableToGetMessagesFaultType>(new UnableToGetMessagesFaultType(),
				"PullMessages already executing");

		// The slot is released by a callback registered on the current operation context, not in a
		// finally block here. Every later failure therefore relies on that callback to free it.
		OperationContextExtensions.ExecuteOnOperationCompleted(OperationContext.Current, () =>
		{
			_pullMessagesSemaphore.Release();
			return Task.CompletedTask;
		});

		DateTime currentTerminationTimeUtc = new DateTime(TerminationTimer.TerminationTicks, DateTimeKind.Utc);

		TimeSpan pullMessagesTimeout = OnvifTimeParser.ParseDuration(request.Timeout);
		// The subscription is kept alive for twice the pull timeout from now. For example, a
		// 10-second timeout moves termination to at least now plus 20 seconds.
		TimeSpan seekEndTimeout = pullMessagesTimeout + pullMessagesTimeout;

		DateTime candidateTerminationTimeUtc = DateTime.UtcNow + seekEndTimeout;
		// Termination is only ever extended. An existing later termination time is kept and is
		// also what the response reports.
		if (candidateTerminationTimeUtc > currentTerminationTimeUtc)
		{
			TerminationTimer.Reschedule(candidateTerminationTimeUtc.Ticks);
			currentTerminationTimeUtc = candidateTerminationTimeUtc;
		}

		NotificationMessageHolderType[] notificationMessages =
			await GetNotificationMessagesAsync(request.MessageLimit, pullMessagesTimeout);

		return new PullMessagesResponse
		{
			CurrentTime = DateTime.UtcNow,
			TerminationTime = currentTerminationTimeUtc,
			NotificationMessage = notificationMessages
		};
	}

	SeekResponse IPullPointSubscription.Seek(SeekRequest request)
	{
		throw new NotImplementedException(nameof(IPullPointSubscription.Seek));
	}

	void IPullPointSubscription.SetSynchronizationPoint()
	{
		throw new NotImplementedException(nameof(IPullPointSubscription.SetSynchronizationPoint));
	}

	protected override System.ServiceModel.ServiceHost CreateServiceHost(string hostName, string hostIp)
	{
		// The same instance serves both contracts.
		Type pullingEventsWebServiceType = typeof(IPullPointSubscription);
		Type subscriptionManagerWebServiceType = typeof(ISubscriptionManager);
		Type[] webServicesInterfaceTypes = new[] { pullingEventsWebServiceType, subscriptionManagerWebServiceType };

		return OnvifServiceHostFactory.CreateHostInternal(this, webServicesInterfaceTypes, hostName, hostIp,
			OnvifConstants.Soap12WsAddressing10Version, true);
	}

	protected override async Task CloseAsync()
	{
		_bufferedEventsProvider.Dispose();

		// NOTE. Ждем завершения PullMessagesAsync с таймаутом
		await _pullMessagesSemaphore.WaitAsync(1000);

		// The wait result is not checked, so the base close runs after at most one second whether
		// or not the slot was obtained.
		await base.CloseAsync();
	}

	private async Task<NotificationMessageHolderType[]> GetNotificationMessagesAsync(int maxMessageCountLimit, TimeSpan pullMessagesTimeout)
	{
		// The message limit and parsed timeout go straight to the queue. Whatever it returns,
		// including nothing, is converted in order.
		IEnumerable<ChannelEvent> distributedEvents =
			await _bufferedEventsProvider.TakeBatchAsync(maxMessageCountLimit, pullMessagesTimeout);

		var notificationMessages = new List<NotificationMessageHolderType>();
		foreach (ChannelEvent distributedEvent in distributedEvents)
		{
			NotificationMessageHolderType notificationMessage =
				_notificationMessagesCreator.CreateNotificationMessage(distributedEvent);
			notificationMessages.Add(notificationMessage);
		}

		return notificationMessages.ToArray();
	}
}
