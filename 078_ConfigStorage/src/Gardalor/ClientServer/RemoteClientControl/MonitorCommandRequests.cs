using System;
using Gardalor.ClientServer.RemoteClientControl.Processors;

namespace Gardalor.ClientServer.RemoteClientControl
{
	/// <summary>
	/// Asks the server to have the client MonitorId show the grid GridInfo (SetGridInfoRequestProcessor).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SetGridInfoRemoteClientCommandRequest : CommandRequest
	{
		public SetGridInfoRemoteClientCommandRequest(ServerUrls serverUrls, AuthInfo authInfo, Guid monitorId, MonitoringGridInfo gridInfo)
			: base(serverUrls, Guid.Empty, authInfo)
		{
			MonitorId = monitorId;
			GridInfo = gridInfo;
		}

		public Guid MonitorId { get; private set; }

		public MonitoringGridInfo GridInfo { get; private set; }
	}

	/// <summary>
	/// Asks the server to have the client MonitorId show the view ViewInfo (SetViewInfoRequestProcessor).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SetViewInfoRemoteClientCommandRequest : CommandRequest
	{
		public SetViewInfoRemoteClientCommandRequest(ServerUrls serverUrls, AuthInfo authInfo, Guid monitorId, ViewInfo viewInfo)
			: base(serverUrls, Guid.Empty, authInfo)
		{
			MonitorId = monitorId;
			ViewInfo = viewInfo;
		}

		public Guid MonitorId { get; private set; }

		public ViewInfo ViewInfo { get; private set; }
	}

	/// <summary>
	/// Asks the server to have the client MonitorId show the text Message on its monitor (SetMessageOnMonitorRequestProcessor).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SetMessageOnMonitorRequest : CommandRequest
	{
		public SetMessageOnMonitorRequest(ServerUrls serverUrls, AuthInfo authInfo, Guid monitorId, string message)
			: base(serverUrls, Guid.Empty, authInfo)
		{
			MonitorId = monitorId;
			Message = message;
		}

		public Guid MonitorId { get; private set; }

		public string Message { get; private set; }
	}

	/// <summary>
	/// The view a client's monitor is asked to show (SetViewInfoRemoteClientCommandRequest); the client program, not part
	/// of this source, reads it.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ViewInfo
	{
	}
}

namespace Gardalor.ClientServer.RemoteClientControl.Processors
{
	/// <summary>The grid a client's monitor is to show, sent to the client (SetGridInfoRequestProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class SetGridInfoProcessor : ClientSideProcessor
	{
		public SetGridInfoProcessor(MonitoringGridInfo gridInfo)
		{
			GridInfo = gridInfo;
		}

		public MonitoringGridInfo GridInfo { get; set; }
	}

	/// <summary>The view a client's monitor is to show, sent to the client (SetViewInfoRequestProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class SetViewInfoProcessor : ClientSideProcessor
	{
		public SetViewInfoProcessor(ViewInfo viewInfo)
		{
			ViewInfo = viewInfo;
		}

		public ViewInfo ViewInfo { get; set; }
	}

	/// <summary>A text to show on a client's monitor, sent to the client (SetMessageOnMonitorRequestProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class SetMessageOnMonitorProcessor : ClientSideProcessor
	{
		public string Message { get; set; }
	}
}
