using System;
using Newtonsoft.Json;

namespace Gardalor.ClientServer.RemoteClientControl
{
	/// <summary>
	/// What the user of a connected client may do that the clients' report tells the store: whether the user's
	/// group receives the messenger's messages.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class RemoteClientUserRights
	{
		public bool MessengerCanReceiveMessages { get; set; }
	}

	/// <summary>
	/// The grid a client's monitor shows: the monitor's number on its workstation.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class MonitoringGridInfo
	{
		public int MonitorNum { get; set; }
	}

	/// <summary>
	/// What a client answers about one of its monitors (GetMonitorInfoProcessor): the grid mode it shows and its grid.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ClientMonitorInfo
	{
		public string ActiveGridMode { get; set; }

		public MonitoringGridInfo MonitoringGridInfo { get; set; }
	}

	/// <summary>
	/// One connected client's monitor as a server reports it to the store: its grid, the connection and the user's
	/// rights.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class RemoteClientInfo
	{
		[JsonConstructor]
		public RemoteClientInfo(string activeGridMode, MonitoringGridInfo monitorInfo, RemoteConnectionInfo remoteConnectionInfo,
			RemoteClientUserRights userRights)
		{
			ActiveGridMode = activeGridMode;
			MonitorInfo = monitorInfo;
			RemoteConnectionInfo = remoteConnectionInfo;
			UserRights = userRights;
		}

		public string ActiveGridMode { get; private set; }

		public MonitoringGridInfo MonitorInfo { get; private set; }

		public RemoteConnectionInfo RemoteConnectionInfo { get; private set; }

		public RemoteClientUserRights UserRights { get; private set; }
	}

	/// <summary>
	/// A client's answer to a command it was sent (by the command's id): the command's result, or the exception it
	/// ended in on the client.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class RemoteClientCommandResult
	{
		public RemoteClientCommandResult(Guid remoteClientCommandId, object resultObject, Exception executionException)
		{
			RemoteClientCommandId = remoteClientCommandId;
			ResultObject = resultObject;
			ExecutionException = executionException;
		}

		public Guid RemoteClientCommandId { get; private set; }

		public object ResultObject { get; private set; }

		public Exception ExecutionException { get; private set; }
	}

	/// <summary>
	/// A client application's result of a remote command it ran (ClientResponseRequestProcessor hands it to the waiting
	/// RemoteCommandDispatcher).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class RemoteClientCommandResultRequest : CommandRequest
	{
		public RemoteClientCommandResultRequest(ServerUrls serverUrls, AuthInfo authInfo, RemoteClientCommandResult remoteClientCommandResult)
			: base(serverUrls, Guid.Empty, authInfo)
		{
			RemoteClientCommandResult = remoteClientCommandResult;
		}

		public RemoteClientCommandResult RemoteClientCommandResult { get; private set; }
	}

	/// <summary>
	/// What a command sent to a client carries in its event (UnifiedExternalCommandEvent): the client-side processors.
	/// </summary>
	public interface ClientCommandPayload
	{
	}

	/// <summary>
	/// The event a server sends a client through the client's info channel to have it run a command: the sending
	/// server, the command and the monitor it is meant for.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class UnifiedExternalCommandEvent : Gardalor.RealTimeFrameProviding.RawEvent
	{
		public UnifiedExternalCommandEvent(Guid serverId, ClientCommandPayload payload, Guid monitorId)
		{
			ServerId = serverId;
			Payload = payload;
			MonitorId = monitorId;
		}

		public Guid ServerId { get; private set; }

		public ClientCommandPayload Payload { get; private set; }

		public Guid MonitorId { get; private set; }
	}
}
