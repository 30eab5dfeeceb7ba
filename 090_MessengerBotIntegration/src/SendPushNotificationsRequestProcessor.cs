/*
 * Deserializes the request parameters into push notifications, turns each non-null one into a
 * MobilePushRunnableMessage sent to users, and passes them to IMobilePushSender inside
 * TaskLauncher.RunLongRunningTaskAsync. The message sequence is a lazy LINQ query, so FillMessage
 * runs when SendMobilePushMessages enumerates it, inside the long-running task. A null
 * notification list becomes an empty list and nothing is sent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.MobilePush;
using Gardalor.Util.TaskUtility;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes;
using Newtonsoft.Json;
using PushNotification = MessengerBotIntegration.SmartAssistant.Types.RestTypes.PushNotification;

internal class SendPushNotificationsRequestProcessor : SmartAssistantRequestProcessorBase
{
	private readonly IMobilePushSender _mobilePushSender;

	public SendPushNotificationsRequestProcessor(IMobilePushSender mobilePushSender, SmartAssistantRequest smartAssistantRequest) : base(smartAssistantRequest)
	{
		_mobilePushSender = mobilePushSender;
	}

	public override async Task ProcessRequestAsync()
	{
		var requestParams = JsonConvert.DeserializeObject<SendPushNotificationsToUsersRequestParameters>(Request.Parameters.ToString());
		// The result is not materialized here, so conversion errors surface while the sender
		// enumerates it, not on this line.
		var messagesRunnable = CreatePushNotifications(requestParams.PushNotifications);

		await TaskLauncher.RunLongRunningTaskAsync(() => { _mobilePushSender.SendMobilePushMessages(messagesRunnable); }, "Exception during task execution");
	}

	private static IEnumerable<MobilePushRunnableMessage> CreatePushNotifications(IReadOnlyCollection<PushNotification> pushNotifications)
	{
		if (pushNotifications == null)
		{
			return new List<MobilePushRunnableMessage>();
		}

		// Null entries are skipped, and each enumeration of the result calls FillMessage again,
		// producing new message objects each time.
		var notificationsToSend = pushNotifications.Where(notification => notification != null).Select(FillMessage);

		return notificationsToSend;
	}

	private static MobilePushRunnableMessage FillMessage(PushNotification notification)
	{
		// A null UsersToSend makes Select throw ArgumentNullException, so every non-null
		// notification needs a user list.
		var users = notification.UsersToSend.Select(user => new Gardalor.Config.User()
		{
			Id = user.Id,
			Name = user.Name
		}).ToList();

		// SendType is always ToUsers, and the remaining fields are copied one to one from the
		// notification.
		var task = new MobilePushRunnableMessage
		{
			SendType = MobilePushSendType.ToUsers,
			ChannelId = notification.ChannelId,
			ChannelName = notification.ChannelName,
			DateTime = notification.DateTime,
			EventType = notification.EventType,
			MessageToSend = notification.MessageToSend,
			ServerId = notification.ServerId,
			UsersToSend = users
		};

		return task;
	}
}
