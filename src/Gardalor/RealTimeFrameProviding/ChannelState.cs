using System;
using System.Collections.Generic;
using Gardalor.IpDevices;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>How a stream of a live channel fares.</summary>
	public enum StreamState
	{
		Offline,
		Online,
		Error
	}

	/// <summary>
	/// The state of a live channel: how each of its streams fares (RealTimeCameraChannel: a stream is online once its
	/// frames come, offline once stopped), whether the channel is being recorded and whether its analog camera is on.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ChannelState
	{
		private readonly Dictionary<ChannelStreamTypes, StreamState> _streams = new Dictionary<ChannelStreamTypes, StreamState>();

		public bool ArchiveRec { get; set; }

		public bool IsAnalogCameraConnected { get; set; }

		/// <summary>Offline for a stream never seen.</summary>
		public StreamState GetStreamState(ChannelStreamTypes streamType)
		{
			lock (_streams)
			{
				StreamState state;
				return _streams.TryGetValue(streamType, out state) ? state : StreamState.Offline;
			}
		}

		public void SetStreamState(ChannelStreamTypes streamType, StreamState state)
		{
			lock (_streams)
				_streams[streamType] = state;
		}

		public Dictionary<ChannelStreamTypes, StreamState> GetStreamStateCopy()
		{
			lock (_streams)
				return new Dictionary<ChannelStreamTypes, StreamState>(_streams);
		}

		/// <summary>The state as it is now, apart from later changes (an event's snapshot).</summary>
		public ChannelState GetCopy()
		{
			var copy = new ChannelState { ArchiveRec = ArchiveRec, IsAnalogCameraConnected = IsAnalogCameraConnected };
			foreach (var pair in GetStreamStateCopy())
				copy._streams[pair.Key] = pair.Value;
			return copy;
		}
	}
}
