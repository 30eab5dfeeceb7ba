/*
 * Subscribes a smart assistant user to notifications about a person and, when possible, registers
 * the user's mobile device for push. The request's parameters are parsed from JSON into
 * SubscribeOnPersonNotificationRequestParameters. A PersonSubscriptionKey and the person id go to
 * the frame event sink, and the device descriptor becomes platform-specific push info that is
 * updated and then registered. All work runs synchronously, and the returned task is already
 * completed.
 */
using System.Threading.Tasks;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using Newtonsoft.Json;

internal class SubscribeOnPersonNotificationRequestProcessor : SmartAssistantRequestProcessorBase
{
	private readonly IFrameEventSink _frsEventSubscriberAndListener;
	private readonly IMobilePushDeviceProvider _mobilePushRegistrator;

	public SubscribeOnPersonNotificationRequestProcessor(
		ISmartAssistantClient smartAssistantConnection,
		Gardalor.MessengerBotIntegration.DataTransferObject.SmartAssistantRequest smartAssistantRequest,
		IFrameEventSink frsEventSubscriberAndListener,
		IMobilePushDeviceProvider mobilePushRegistrator)
		: base(smartAssistantRequest)
	{
		// The constructor changes the injected sink, pointing its Notifier at this client
		// connection.
		frsEventSubscriberAndListener.Notifier = smartAssistantConnection;
		_frsEventSubscriberAndListener = frsEventSubscriberAndListener;
		_mobilePushRegistrator = mobilePushRegistrator;
	}

	public override Task ProcessRequestAsync()
	{
		var requestParams =
			JsonConvert.DeserializeObject<SubscribeOnPersonNotificationRequestParameters>(
				Request.Parameters.ToString());

		var subscribeInfo = new PersonSubscriptionKey(UserAuthInfo, requestParams.SmartAssistantUserId, requestParams.FaceRecognitionModuleName);
		_frsEventSubscriberAndListener.SubscribeUserNotificationToFace(subscribeInfo, requestParams.PersonId);
		var pushDeviceInfo = GetMobilePushDeviceInfo(
			requestParams.Device, Request.Login);
		// Platforms other than iOS and Android skip push registration, but the face subscription
		// above has already been made.
		if (pushDeviceInfo == null)
		{ return Task.CompletedTask; }

		_mobilePushRegistrator.UpdateMobilePushDeviceForUser(pushDeviceInfo);
		_mobilePushRegistrator.RegisterUserAtMobilePush(pushDeviceInfo);
		return Task.CompletedTask;
	}

	private static Gardalor.MobilePush.MobilePushDeviceInfo GetMobilePushDeviceInfo(PushDeviceDescriptor device, string userName)
	{
		var result = GetMobilePushInfo(device.Platform);
		if (result == null)
		{ return null; }

		// The push user name comes from the request's login, and the descriptor's own UserName is
		// not read.
		result.Token = device.DeviceId;
		result.UserName = userName;
		return result;
	}

	private static Gardalor.MobilePush.MobilePushDeviceInfo GetMobilePushInfo(Platform platform)
	{
		switch (platform)
		{
			case Platform.iOS:
				return new Gardalor.MobilePush.MobilePushAppleDeviceInfo();
			case Platform.Android:
				return new Gardalor.MobilePush.MobilePushAndroidDeviceInfo();
			default:
				return null;
		}
	}
}
