using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.PTZ;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// A server-side camera service: it runs a channel's streams as SubStreams of the classes its subclass names per
	/// stream type (_subStreamTypes). A stream's video and its sound (SubStreamA and SoundMainStream for the main
	/// stream, SubStreamB and SoundAltStream for the alternative one, SubStreamC for the third) come from one
	/// SubStream, which runs while either of the two is started; its frames go out for the types that are started.
	/// </summary>
	public abstract class StreamProviderBase : ICameraServiceProvider
	{
		private static readonly StreamGroup[] StreamGroups =
		{
			new StreamGroup(StreamTypes.Main, ChannelStreamTypes.SubStreamA, ChannelStreamTypes.SoundMainStream),
			new StreamGroup(StreamTypes.Extra, ChannelStreamTypes.SubStreamB, ChannelStreamTypes.SoundAltStream),
			new StreamGroup(StreamTypes.Extra2, ChannelStreamTypes.SubStreamC, ChannelStreamTypes.None)
		};

		protected readonly Dictionary<ChannelStreamTypes, Type> _subStreamTypes = new Dictionary<ChannelStreamTypes, Type>();

		protected readonly IServerForChannelResolver ServerForChannelResolver;

		protected readonly ConnectionParameters ConParams;

		protected readonly SubStreamParameters[] SubParams;

		/// <summary>
		/// The servers the channel is bound to (its server, reserving and replication server) and the credentials
		/// to reach them with, as getListOfServers found them.
		/// </summary>
		protected readonly List<SecServer> Servers = new List<SecServer>();

		protected AuthInfo ServersAuthInfo;

		private readonly object _syncRoot = new object();
		private readonly Dictionary<StreamTypes, SubStream> _subStreams = new Dictionary<StreamTypes, SubStream>();
		private ChannelStreamTypes _startedStreams;

		protected StreamProviderBase(IServerForChannelResolver serverForChannelResolver, ConnectionParameters conParams, SubStreamParameters[] subParams)
		{
			ServerForChannelResolver = serverForChannelResolver;
			ConParams = conParams;
			SubParams = subParams ?? new SubStreamParameters[0];
		}

		public event NewRawFrameEventHandler NewRawFrame;

		/// <summary>
		/// Called on each SubStream the service creates, before it starts.
		/// </summary>
		protected virtual void ConfigureSubStream(SubStream subStream)
		{
		}

		protected void getListOfServers(AuthInfo authInfo)
		{
			ServersAuthInfo = authInfo;
			Servers.Clear();
			var channelId = ConParams.Id;
			foreach (var server in new[]
			{
				ServerForChannelResolver.FindServerByChannel(channelId),
				ServerForChannelResolver.FindReservingServerByChannel(channelId),
				ServerForChannelResolver.FindReplicationServerByChannel(channelId)
			})
			{
				if (server != null && !Servers.Contains(server))
					Servers.Add(server);
			}
		}

		/// <summary>
		/// Starts the type's stream; does nothing for a type the service has no class for. A stream with no
		/// parameters given runs on the defaults of its kind.
		/// </summary>
		public void StartStream(ChannelStreamTypes channelStreamType)
		{
			SubStream subStream;
			lock (_syncRoot)
			{
				var group = FindGroup(channelStreamType);
				Type subStreamType;
				if (group == null || !_subStreamTypes.TryGetValue(channelStreamType, out subStreamType) || subStreamType == null)
					return;
				_startedStreams |= channelStreamType;
				if (_subStreams.ContainsKey(group.StreamType))
					return;
				var parameters = SubParams.FirstOrDefault(p => p != null && p.StreamType == group.StreamType)
					?? new SubStreamParameters(group.StreamType);
				subStream = (SubStream)Activator.CreateInstance(subStreamType, ConParams, parameters);
				subStream.VideoStreamType = group.VideoStreamType;
				subStream.SoundStreamType = group.SoundStreamType;
				subStream.NewRawFrame += OnSubStreamFrame;
				ConfigureSubStream(subStream);
				_subStreams.Add(group.StreamType, subStream);
			}
			subStream.Start();
		}

		/// <summary>
		/// Stops the type; the SubStream stops when neither its video nor its sound is started any more.
		/// </summary>
		public void StopStream(ChannelStreamTypes channelStreamType)
		{
			SubStream subStream;
			lock (_syncRoot)
			{
				_startedStreams &= ~channelStreamType;
				var group = FindGroup(channelStreamType);
				if (group == null || (_startedStreams & (group.VideoStreamType | group.SoundStreamType)) != 0
					|| !_subStreams.TryGetValue(group.StreamType, out subStream))
					return;
				_subStreams.Remove(group.StreamType);
			}
			StopSubStream(subStream);
		}

		public void Release()
		{
			List<SubStream> subStreams;
			lock (_syncRoot)
			{
				_startedStreams = ChannelStreamTypes.None;
				subStreams = _subStreams.Values.ToList();
				_subStreams.Clear();
			}
			foreach (var subStream in subStreams)
				StopSubStream(subStream);
		}

		/// <summary>
		/// The streams of this service only receive: the service has no way to play sound on the device, so the
		/// frame goes nowhere.
		/// </summary>
		public virtual void SendSound(RawSoundFrame frame)
		{
		}

		/// <summary>The service holds no PTZ controller.</summary>
		public virtual IPtzController GetPtzController()
		{
			return null;
		}

		/// <summary>The service holds no digital outputs controller.</summary>
		public virtual IDigitalOutputsController GetDigitalOutputsController()
		{
			return null;
		}

		private void StopSubStream(SubStream subStream)
		{
			subStream.NewRawFrame -= OnSubStreamFrame;
			subStream.Stop();
		}

		private void OnSubStreamFrame(object sender, NewRawFrameEventArgs e)
		{
			lock (_syncRoot)
			{
				if ((_startedStreams & e.StreamType) == 0)
					return;
			}
			var handler = NewRawFrame;
			if (handler != null)
				handler(this, e);
		}

		private static StreamGroup FindGroup(ChannelStreamTypes channelStreamType)
		{
			return StreamGroups.FirstOrDefault(g => channelStreamType != ChannelStreamTypes.None
				&& (channelStreamType == g.VideoStreamType || channelStreamType == g.SoundStreamType));
		}

		private sealed class StreamGroup
		{
			public StreamGroup(StreamTypes streamType, ChannelStreamTypes videoStreamType, ChannelStreamTypes soundStreamType)
			{
				StreamType = streamType;
				VideoStreamType = videoStreamType;
				SoundStreamType = soundStreamType;
			}

			public StreamTypes StreamType { get; }

			public ChannelStreamTypes VideoStreamType { get; }

			public ChannelStreamTypes SoundStreamType { get; }
		}
	}
}
