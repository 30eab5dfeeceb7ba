using System;

namespace Gardalor.ClientServer.Messenger
{
	/// <summary>
	/// Asks the server to deliver a messenger message to each of its recipients' clients (SendMessageRequestProcessor);
	/// MonitorId names the one client when the message goes to one.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SendMessageRequest : CommandRequest
	{
		public SendMessageRequest(ServerUrls serverUrls, AuthInfo authInfo, Guid monitorId, Message message)
			: base(serverUrls, Guid.Empty, authInfo)
		{
			MonitorId = monitorId;
			Message = message;
		}

		public Guid MonitorId { get; private set; }

		public Message Message { get; private set; }
	}

	/// <summary>
	/// Asks the server to tell the client MonitorId that the receiver ReceiverId has read the message MessageId
	/// (ConfirmMessageRequestProcessor).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ConfirmMessageRequest : CommandRequest
	{
		public ConfirmMessageRequest(ServerUrls serverUrls, AuthInfo authInfo, Guid monitorId, Guid messageId, Guid receiverId)
			: base(serverUrls, Guid.Empty, authInfo)
		{
			MonitorId = monitorId;
			MessageId = messageId;
			ReceiverId = receiverId;
		}

		public Guid MonitorId { get; private set; }

		public Guid MessageId { get; private set; }

		public Guid ReceiverId { get; private set; }
	}
}

/// <summary>The request processors' metrics (SendMessageRequestProcessor: "SendMessage").</summary>
public static class McLoggerMetrics
{
	/// <summary>Notes one occurrence of the metric in the log, at debug level.</summary>
	public static void RegisterMetric(this Gardalor.IMcLogger logger, string metricName)
	{
		logger.LogDebug("Metric: " + metricName);
	}
}
