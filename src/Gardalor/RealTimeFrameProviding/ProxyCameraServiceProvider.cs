using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.Util;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// A camera service fed by another server's live stream: the channel's frames are taken from the servers the
	/// channel is bound to (its server, then its reserving and replication server), asked with the requester's
	/// credentials by ProxyRequests for the stream's video and, with the channel's sound on, its sound.
	/// </summary>
	public class ProxyCameraServiceProvider : StreamProviderBase
	{
		private readonly IMultiServerConfigReader _multiServerConfigReader;

		public ProxyCameraServiceProvider(IServerForChannelResolver serverForChannelResolver,
			IMultiServerConfigReader multiServerConfigReader, ConnectionParameters conParams,
			SubStreamParameters[] subParams, AuthInfo authInfo)
			: base(serverForChannelResolver, conParams, subParams)
		{
			_multiServerConfigReader = multiServerConfigReader;
			_subStreamTypes[ChannelStreamTypes.SubStreamA] = typeof(ProxySubStream);
			_subStreamTypes[ChannelStreamTypes.SubStreamB] = typeof(ProxySubStream);
			_subStreamTypes[ChannelStreamTypes.SubStreamC] = typeof(ProxySubStream);
			_subStreamTypes[ChannelStreamTypes.SoundMainStream] = typeof(ProxySubStream);
			_subStreamTypes[ChannelStreamTypes.SoundAltStream] = typeof(ProxySubStream);
			getListOfServers(authInfo);
		}

		protected override void ConfigureSubStream(SubStream subStream)
		{
			base.ConfigureSubStream(subStream);
			var proxySubStream = subStream as ProxySubStream;
			if (proxySubStream != null)
				proxySubStream.SetServers(Servers.Select(server => _multiServerConfigReader.GetServerUrls(server.Id)).ToList(), ServersAuthInfo);
		}
	}

	/// <summary>
	/// One stream of a proxied channel: each connection takes the next of the channel's servers and asks it again and
	/// again for the stream's frames until the stream is stopped or the server fails; the sound is asked for on a
	/// thread of its own, so a stream without sound does not hold its video back.
	/// </summary>
	public class ProxySubStream : SubStream
	{
		private List<ServerUrls> _serverUrls = new List<ServerUrls>();
		private AuthInfo _authInfo;
		private int _serverIndex = -1;
		private Connection _connection;

		public ProxySubStream(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams)
		{
		}

		internal void SetServers(List<ServerUrls> serverUrls, AuthInfo authInfo)
		{
			_serverUrls = serverUrls;
			_authInfo = authInfo;
		}

		protected override bool Connect()
		{
			if (_serverUrls.Count == 0)
				return false;
			_serverIndex = (_serverIndex + 1) % _serverUrls.Count;
			_connection = new Connection { ServerUrl = _serverUrls[_serverIndex] };
			return true;
		}

		protected override void ShutdownStream()
		{
			_connection.IsShutdown = true;
		}

		protected override void ReceiveFrames()
		{
			var connection = _connection;
			if (ConParams.IsSoundOn && SoundStreamType != ChannelStreamTypes.None)
				new Thread(() => ReceiveSound(connection)) { IsBackground = true, Name = GetFakeStreamName() + " sound" }.Start();
			try
			{
				ReceiveStream(connection, true);
			}
			finally
			{
				connection.IsShutdown = true;
			}
		}

		private void ReceiveSound(Connection connection)
		{
			while (!connection.IsShutdown)
			{
				try
				{
					ReceiveStream(connection, false);
				}
				catch (Exception ex)
				{
					if (connection.IsShutdown)
						return;
					LoggerFactory.LogException(ex, "Ошибка при получении звука: " + GetFakeStreamName());
					ThreadUtils.SleepSmart(1000);
				}
			}
		}

		// The id this receiver's video and sound requests share.
		private readonly Guid _requesterId = Guid.NewGuid();

		private void ReceiveStream(Connection connection, bool isVideo)
		{
			var request = new ProxyRequest(connection.ServerUrl, ConParams.Id, _authInfo) { IsVideo = isVideo, StreamType = SubParams.StreamType, RequesterId = _requesterId };
			while (!connection.IsShutdown)
			{
				foreach (var item in ServerExecutor.Send(request))
				{
					var frame = item is FrameRef ? ((FrameRef)item).FrameWrapper : item as RawFrameWrapper;
					if (frame == null || connection.IsShutdown)
						continue;
					// A sound request is also answered, while there is no sound, with an empty video frame now and
					// then (its keep-alive): only the kind asked for goes out.
					if (isVideo && frame.Frame is Gardalor.Frames.Video.RawVideoFrame)
						ProcessVideoFrame((Gardalor.Frames.Video.RawVideoFrame)frame.Frame);
					else if (!isVideo && frame.Frame is RawSoundFrame)
						ProcessAudioFrame((RawSoundFrame)frame.Frame);
				}
			}
		}

		protected override string GetFakeStreamName()
		{
			var connection = _connection;
			return "proxy " + ConParams.Id + " " + SubParams.StreamType + " " + (connection == null ? null : connection.ServerUrl);
		}

		private sealed class Connection
		{
			public ServerUrls ServerUrl;

			public volatile bool IsShutdown;
		}
	}
}
