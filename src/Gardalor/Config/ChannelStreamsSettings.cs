using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Config
{
	/// <summary>
	/// A channel's streams by their kind, over what the channel holds: the main stream is its MainStreamSettings (always
	/// on, rotated by MainStreamRotationMode), the alternative one (Extra, also named Sub) its AlternativeStreamSettings
	/// (on with UseAlternativeStream, rotated by AltStreamRotationMode); the second and third alternative ones are kept in
	/// its StreamStates. A stream's roles are kept in StreamStates; the main stream has every role until roles are set.
	/// </summary>
	public class ChannelStreamsSettings : IEnumerable<KeyValuePair<StreamTypes, ChannelStreamSettings>>
	{
		private static readonly StreamTypes[] Kinds = { StreamTypes.Main, StreamTypes.Extra, StreamTypes.Extra2, StreamTypes.Extra3 };

		private readonly SecChannel _channel;

		public ChannelStreamsSettings(SecChannel channel)
		{
			_channel = channel;
		}

		public ChannelStreamSettings this[StreamTypes streamType]
		{
			get { return new ChannelStreamSettings(_channel, streamType == StreamTypes.Sub ? StreamTypes.Extra : streamType); }
			// The stream's parameters are kept where the getter reads them (081's analytics-server camera command).
			set
			{
				var kind = streamType == StreamTypes.Sub ? StreamTypes.Extra : streamType;
				if (kind == StreamTypes.Main)
					_channel.MainStreamSettings = value.Parameters;
				else if (kind == StreamTypes.Extra)
					_channel.AlternativeStreamSettings = value.Parameters;
				else
				{
					ChannelStreamState state;
					if (!_channel.StreamStates.TryGetValue(kind, out state))
						_channel.StreamStates[kind] = state = new ChannelStreamState();
					state.Parameters = value.Parameters;
				}
			}
		}

		public IEnumerator<KeyValuePair<StreamTypes, ChannelStreamSettings>> GetEnumerator()
		{
			return Kinds.Select(kind => new KeyValuePair<StreamTypes, ChannelStreamSettings>(kind, this[kind])).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>One stream of a channel: what it is asked for (format, resolution, frame rate), whether it is on, its
	/// rotation and what it serves (roles).</summary>
	public class ChannelStreamSettings
	{
		private readonly SecChannel _channel;
		private readonly StreamTypes _streamType;

		public ChannelStreamSettings(SubStreamParameters parameters)
		{
			Parameters = parameters;
		}

		/// <summary>
		/// The main and alternative streams' parameters are made on the channel when it has none, the second and third
		/// alternative ones in its StreamStates; another kind reads as that kind's defaults. Reading whether a stream is
		/// on or its rotation keeps nothing.
		/// </summary>
		internal ChannelStreamSettings(SecChannel channel, StreamTypes streamType)
		{
			_channel = channel;
			_streamType = streamType;
			if (streamType == StreamTypes.Main)
				Parameters = channel.MainStreamSettings ?? (channel.MainStreamSettings = new SubStreamParameters(streamType));
			else if (streamType == StreamTypes.Extra)
				Parameters = channel.AlternativeStreamSettings ?? (channel.AlternativeStreamSettings = new SubStreamParameters(streamType));
			else if (streamType == StreamTypes.Extra2 || streamType == StreamTypes.Extra3)
				Parameters = StoredState.Parameters ?? (StoredState.Parameters = new SubStreamParameters(streamType));
			else
				Parameters = new SubStreamParameters(streamType);
		}

		public SubStreamParameters Parameters { get; }

		private ChannelStreamState State
		{
			get
			{
				ChannelStreamState state;
				return _channel.StreamStates.TryGetValue(_streamType, out state) ? state : new ChannelStreamState();
			}
		}

		private ChannelStreamState StoredState
		{
			get
			{
				ChannelStreamState state;
				if (!_channel.StreamStates.TryGetValue(_streamType, out state))
					_channel.StreamStates[_streamType] = state = new ChannelStreamState();
				return state;
			}
		}

		public bool IsEnabled
		{
			get { return _streamType == StreamTypes.Main || (_streamType == StreamTypes.Extra ? _channel.UseAlternativeStream : State.IsEnabled); }
			set
			{
				if (_streamType == StreamTypes.Extra)
					_channel.UseAlternativeStream = value;
				else if (_streamType != StreamTypes.Main)
					StoredState.IsEnabled = value;
			}
		}

		public RotationModes RotationMode
		{
			get
			{
				if (_streamType == StreamTypes.Main)
					return _channel.MainStreamRotationMode;
				return _streamType == StreamTypes.Extra ? _channel.AltStreamRotationMode : State.RotationMode;
			}
			set
			{
				if (_streamType == StreamTypes.Main)
					_channel.MainStreamRotationMode = value;
				else if (_streamType == StreamTypes.Extra)
					_channel.AltStreamRotationMode = value;
				else
					StoredState.RotationMode = value;
			}
		}

		/// <summary>The stream's roles (the list is the channel's: changing it changes them).</summary>
		public List<CameraStreamRole> StreamRoles
		{
			get
			{
				var state = StoredState;
				if (state.Roles == null)
					state.Roles = _streamType == StreamTypes.Main
						? new List<CameraStreamRole> { CameraStreamRole.Live, CameraStreamRole.Archive, CameraStreamRole.Recognition, CameraStreamRole.ExportToCloudArchive }
						: new List<CameraStreamRole>();
				return state.Roles;
			}
		}
	}

	/// <summary>What a channel keeps of one of its streams (SecChannel.StreamStates).</summary>
	[System.Serializable]
	[GardalorSerializable]
	public class ChannelStreamState
	{
		public SubStreamParameters Parameters { get; set; }

		public bool IsEnabled { get; set; }

		public RotationModes RotationMode { get; set; }

		public List<CameraStreamRole> Roles { get; set; }
	}
}
