using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// Opens a client's info channel to a server: the server keeps the answer open and sends the events the channel
	/// subscribes to (SubscribeEventsRequest) as they come, with keep-alive events between them.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class InfoChannelRequest : ServerRequest
	{
		public InfoChannelRequest(string serverUrl, AuthInfo authInfo, bool isClientSide)
			: base(serverUrl, authInfo)
		{
			IsClientSide = isClientSide;
		}

		/// <summary>False when a server opens the channel to another server.</summary>
		public bool IsClientSide { get; private set; }

		/// <summary>The info channel's id (the request's Id, SetId), which its subscriptions name.</summary>
		public Guid InfoChannelId
		{
			get { return Id; }
		}
	}

	/// <summary>
	/// Sets what an open info channel receives: the events of the channels subscribed and the system events selected.
	/// Each request names the one sent before it on the same info channel, so the server can tell a late one.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SubscribeEventsRequest : CommandRequest
	{
		public SubscribeEventsRequest(string serverUrl, Guid infoChannelId, List<ChannelEventSubscription> channelEventSubscriptions,
			SelectedItems<Guid> systemEvents, Guid previousRequestId, AuthInfo authInfo)
			: base(serverUrl, authInfo)
		{
			Id = Guid.NewGuid();
			InfoChannelId = infoChannelId;
			ChannelEventSubscriptions = channelEventSubscriptions;
			SystemEvents = systemEvents;
			PreviousRequestId = previousRequestId;
		}

		public Guid InfoChannelId { get; private set; }

		public List<ChannelEventSubscription> ChannelEventSubscriptions { get; private set; }

		public SelectedItems<Guid> SystemEvents { get; private set; }

		public Guid PreviousRequestId { get; private set; }

		/// <summary>
		/// A subscription passed on by a proxy server names the info channel and the request before it by the ids
		/// the proxy gave them there: their bytes reversed, as the proxy reverses the ids of the requests it passes on.
		/// </summary>
		public void ReverseInfoChannelIdAndLastSentRequestId()
		{
			InfoChannelId = new Guid(InfoChannelId.ToByteArray().Reverse().ToArray());
			PreviousRequestId = new Guid(PreviousRequestId.ToByteArray().Reverse().ToArray());
		}
	}

	/// <summary>Asks a server who it is (ServerInfoRequestProcessor answers with ServerInfoEx); needs no credentials.</summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerInfoRequest : ServerRequest
	{
		public ServerInfoRequest(string serverUrl)
			: base(serverUrl, null)
		{
		}

		public ServerInfoRequest(ServerUrls serverUrls)
			: base(serverUrls, null)
		{
		}
	}

	/// <summary>Asks a server for the configuration as its user sees it (GetSingleUserConfigRequestProcessor answers it).</summary>
	[Serializable]
	[GardalorSerializable]
	public class CommonConfigRequest : ServerRequest
	{
		public CommonConfigRequest(string serverUrl, AuthInfo authInfo)
			: base(serverUrl, authInfo)
		{
		}
	}
}
