/*
 * Sends one-shot notifications to smart-assistant users when a face they subscribed to is detected
 * on a camera. Subscriptions are kept per face id under one lock, and each new subscription calls
 * Start on the real-time event receiver. When an event with face-detection attachments arrives,
 * subscribers of that face who have archive access to the event's channel are removed from the map
 * and notified. The receiver is stopped once the map is empty. Each notification carries the event
 * frame as Base64, the person's name fetched with the first notified subscriber's credentials, and
 * camera and server details, and is sent through Notifier.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Analysis.FaceRecognition;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;
using MessengerBotIntegration.SmartAssistant;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes;

/// <summary>
/// Формирует и отправляет уведомление для "Умного Ассистента".
/// </summary>
internal class FaceNotificationService : IService, IFrameEventSink
{
	private readonly IRealTimeFrameProvider _multiServerEventReceiver;
	private readonly IMultiServerConfigProvider _multiServerConfigProvider;
	private readonly IFaceClientProvider _faceDataProviderResolver;
	private readonly ISingleServerConfigReader _singleServerConfigReader;
	private readonly IAuthorizator _authorizator;
	private readonly FaceImageService _archiveFrameProvider;
	private ISmartAssistantClient _client;

	/// <summary>
	/// Словарь: ключ: идентификатор распознанного лица, значение: список подписчиков.
	/// </summary>
	private readonly Dictionary<Guid, List<PersonSubscriptionKey>> _subscribersByFaceId = new Dictionary<Guid, List<PersonSubscriptionKey>>();
	/// <summary>
	/// Guards the subscription map and the receiver Start/Stop calls made while it is held, since
	/// subscriptions and received events can run on different threads.
	/// </summary>
	private readonly object _subscribersLockObject = new object();

	public FaceNotificationService(IRealTimeFrameProvider multiServerEventReceiver,
		IFaceImagePreparingService framesReceiver,
		IMultiServerConfigProvider multiServerConfigProvider,
		IFaceClientProvider faceDataProviderResolver,
		ISingleServerConfigReader singleServerConfigReader,
		IAuthorizator authorizator)
	{
		_multiServerEventReceiver = multiServerEventReceiver;
		_multiServerConfigProvider = multiServerConfigProvider;
		_faceDataProviderResolver = faceDataProviderResolver;
		_singleServerConfigReader = singleServerConfigReader;
		_authorizator = authorizator;
		_archiveFrameProvider = new FaceImageService(framesReceiver);
		// The handler is attached for the object's whole lifetime; events are only delivered while
		// the receiver is started.
		_multiServerEventReceiver.EventReceived += NotifyUsersAboutReceivedEventAsync;
	}

	/// <summary>
	/// Must be set before any matching event arrives, because sending goes through this client.
	/// </summary>
	public ISmartAssistantClient Notifier
	{
		get { return _client; }
		set { _client = value; }
	}

	public void SubscribeUserNotificationToFace(PersonSubscriptionKey subscriber, Guid faceId)
	{
		lock (_subscribersLockObject)
		{
			// Start is called on every subscription, not only the first, so it runs again after
			// the receiver was stopped.
			_multiServerEventReceiver.Start();
			if (_subscribersByFaceId.TryGetValue(faceId, out var subscribers))
			{
				// Duplicate subscriptions of the same key to the same face are ignored, relying on
				// the key's equality.
				if (!subscribers.Contains(subscriber))
				{
					subscribers.Add(subscriber);
				}

				return;
			}

			_subscribersByFaceId[faceId] = new List<PersonSubscriptionKey> { subscriber };
		}
	}

	/// <summary>
	/// Event handler signature forces async void, so every exception is caught and logged here to
	/// keep it from escaping the handler.
	/// </summary>
	private async void NotifyUsersAboutReceivedEventAsync(CoreEvent coreEvent)
	{
		try
		{
			// Events without face-detection attachments, or with no subscribers eligible to be
			// notified, end here without sending.
			if (!(coreEvent.RawEvent.GetAttachments() is FaceDetectedNotifyEventAttachments faceEvent) ||
				!TryGetUsersToNotify(coreEvent, faceEvent, out var usersToNotification))
			{
				return;
			}

			await SendNotificationToUsersAsync(coreEvent, usersToNotification, faceEvent);
		}
		catch (Exception exception)
		{
			SmartAssistantLoggers.ServiceLogger.LogException(exception, "Ошибка при отправке уведомления для умного ассистента. (FFAB2B8A-279E-4088-B2D3-3F1691FE6133)");
		}
	}

	private async Task SendNotificationToUsersAsync(
		CoreEvent coreEvent,
		List<PersonSubscriptionKey> eventSubscribers,
		FaceDetectedNotifyEventAttachments faceEvent)
	{
		var commonConfig = _multiServerConfigProvider.GetFullConfig();
		var encodedEventFrame = await GetBase64EncodedEventFrameOrDefaultAsync(coreEvent, eventSubscribers, faceEvent);
		// The list is never empty here because TryGetUsersToNotify returns false for an empty
		// match; the first subscriber's credentials and module are used for the person lookup on
		// behalf of everyone.
		var subscriberToGetPersonData = eventSubscribers.First();
		var person = await GetPersonDataAsync(faceEvent.FaceId, subscriberToGetPersonData.AuthInfo, subscriberToGetPersonData.FaceRecognitionModuleName);
		var channel = commonConfig.ChannelsConfig.SecChannels.FirstOrDefault(secChannel => secChannel.Id == coreEvent.ChannelId);
		var serverId = _singleServerConfigReader.TryGetServerId();
		var usersToNotificationIds = eventSubscribers.Select(subscriber => subscriber.SmartAssistantUserId).ToList();
		var personData = new PersonNotificationResponse
		{
			ServerId = serverId,
			UsersToNotification = usersToNotificationIds,
			CameraId = coreEvent.ChannelId,
			CameraName = channel?.Name,
			PersonId = faceEvent.FaceId,
			PhotoBase64 = encodedEventFrame ?? string.Empty,
			DateTime = coreEvent.RawEvent.EventTime.ToLocalTime(),
			EventType = coreEvent.RawEvent.GetType().ToString()
		};

		// Name fields are filled only on success; otherwise the lookup's status code and error
		// message are still forwarded with the camera and photo data.
		if (person.Code == System.Net.HttpStatusCode.OK)
		{
			personData.FirstName = person.Payload.FirstName;
			personData.LastName = person.Payload.SecondName;
			personData.Patronymic = person.Payload.Patronymic;
		}

		var message = new PayloadWrapper<PersonNotificationResponse>
		{
			Code = person.Code,
			ErrorMessage = person.ErrorMessage,
			Payload = personData
		};

		// StartAsync is awaited before each send.
		await Notifier.StartAsync();
		await Notifier.SendCommandAsync(SmartAssistantMethod.PostNotifyPerson, message);
	}

	private async Task<PayloadWrapper<DetailedPersonDescription>> GetPersonDataAsync(Guid personId, AuthInfo authInfo, string module)
	{
		var requestParameters = new GetPersonRequestParameters
		{
			PersonId = personId,
			Module = module
		};

		var personData = await _faceDataProviderResolver
			.GetFaceClient()
			.GetPerson(authInfo, requestParameters);

		return personData;
	}

	private bool TryGetUsersToNotify(CoreEvent coreEvent, FaceDetectedNotifyEventAttachments faceEvent, out List<PersonSubscriptionKey> usersToNotification)
	{
		usersToNotification = new List<PersonSubscriptionKey>();
		lock (_subscribersLockObject)
		{
			if (!_subscribersByFaceId.TryGetValue(faceEvent.FaceId, out var subscribersToFace))
			{
				return false;
			}

			// Only subscribers granted archive access to the event's channel are notified; the
			// others keep their subscription for later events.
			usersToNotification = subscribersToFace.Where(subscriber => IsGrantedArchive(subscriber, coreEvent)).ToList();
			if (!usersToNotification.Any())
			{
				return false;
			}

			// Notified subscribers are dropped, making each subscription one-shot. Example: face F
			// has A and B, only A is granted, so A is notified and F maps to just B.
			subscribersToFace = subscribersToFace.Except(usersToNotification).ToList();
			if (!subscribersToFace.Any())
			{
				_subscribersByFaceId.Remove(faceEvent.FaceId);
			}
			else
			{
				_subscribersByFaceId[faceEvent.FaceId] = subscribersToFace;
			}

			// With no subscriptions left the receiver is stopped until the next
			// SubscribeUserNotificationToFace call starts it again.
			if (_subscribersByFaceId.Count == 0)
			{
				_multiServerEventReceiver.Stop();
			}
		}

		return true;
	}

	private async Task<string> GetBase64EncodedEventFrameOrDefaultAsync(
		CoreEvent coreEvent,
		List<PersonSubscriptionKey> usersToNotification,
		FaceDetectedNotifyEventAttachments faceEvent)
	{
		// The photo is requested with the first notified subscriber's credentials, the same one
		// used for the person lookup.
		var firstSubscriber = usersToNotification.First();
		var eventFrameJpgBytes = await _archiveFrameProvider
			.GetFacePhotoAsync(
				firstSubscriber.AuthInfo,
				faceEvent,
				coreEvent.ChannelId,
				coreEvent.RawEvent.EventTime);

		// A missing frame becomes an empty string, so the notification is still sent without a
		// photo.
		if (eventFrameJpgBytes == null)
		{
			return string.Empty;
		}

		return Convert.ToBase64String(eventFrameJpgBytes);
	}

	private bool IsGrantedArchive(PersonSubscriptionKey subscriber, CoreEvent coreEvent)
	{
		// Reads the full config once per subscriber check, and runs while the subscription lock is
		// held.
		var commonConfig = _multiServerConfigProvider.GetFullConfig();
		var user = _authorizator.TryGetAuthenticatedUser(subscriber.AuthInfo);
		var isArchiveGrant = commonConfig.IsGrantedArchiveForUser(user, coreEvent.ChannelId);
		return isArchiveGrant;
	}
}
