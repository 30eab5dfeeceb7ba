using System;
using System.Collections.Generic;

namespace Gardalor.Monitoring
{
	/// <summary>
	/// One camera of the server as the monitoring answer gives it (CameraStatisticsBuilder): its channel, each stream's
	/// state, the archive's bitrate of its video and the camera's status.
	/// </summary>
	public class CameraStatistic
	{
		public CameraStatistic(Guid id, string name, Dictionary<StreamTypes, StreamStatus> streams, double archiveBitrate, CameraStatus connectionStatus)
		{
			Id = id;
			Name = name;
			Streams = streams;
			ArchiveBitrate = archiveBitrate;
			ConnectionStatus = connectionStatus;
		}

		public Guid Id { get; private set; }

		public string Name { get; private set; }

		public Dictionary<StreamTypes, StreamStatus> Streams { get; private set; }

		public double ArchiveBitrate { get; private set; }

		public CameraStatus ConnectionStatus { get; private set; }

		// The names the channel status REST resource reads (ChannelsStatusProvider): every stream type (one not seen, as
		// for a channel not running, disabled), the alternative stream's state, the archive's bitrate, the status.
		public Dictionary<StreamTypes, StreamStatus> StreamsStatuses
		{
			get
			{
				var streams = new Dictionary<StreamTypes, StreamStatus>();
				foreach (StreamTypes streamType in Enum.GetValues(typeof(StreamTypes)))
				{
					StreamStatus status;
					streams[streamType] = Streams.TryGetValue(streamType, out status) ? status : new StreamStatus(false, 0, false, false, false, false);
				}
				return streams;
			}
		}

		public bool AltEnabled => StreamsStatuses[StreamTypes.ST_ALTERNATIVE].IsEnabled;

		public double WriteVideoMbps => ArchiveBitrate;

		public string Status => ConnectionStatus.ToString();
	}

	/// <summary>
	/// One stream of a camera: whether it is on, its bitrate (megabits a second), and for its video and its sound
	/// whether a long-lived subscriber watches it and whether it then comes too slowly (an error).
	/// </summary>
	public class StreamStatus
	{
		public StreamStatus(bool isEnabled, double bitrateMb, bool isErrorOnVideo, bool isVideoHasAnySubscribers, bool isErrorOnSound, bool isSoundHasAnySubscribers)
		{
			IsEnabled = isEnabled;
			BitrateMb = bitrateMb;
			IsErrorOnVideo = isErrorOnVideo;
			IsVideoHasAnySubscribers = isVideoHasAnySubscribers;
			IsErrorOnSound = isErrorOnSound;
			IsSoundHasAnySubscribers = isSoundHasAnySubscribers;
		}

		public bool IsEnabled { get; private set; }

		public double BitrateMb { get; private set; }

		public bool IsErrorOnVideo { get; private set; }

		public bool IsVideoHasAnySubscribers { get; private set; }

		public bool IsErrorOnSound { get; private set; }

		public bool IsSoundHasAnySubscribers { get; private set; }

		/// <summary>The bitrate under the name the channel status REST resource reads.</summary>
		public double VideoMbps => BitrateMb;
	}

	/// <summary>A camera's status, worst stream first (CameraStatisticsBuilder).</summary>
	public enum CameraStatus
	{
		Ok,
		NoSubscribers,
		NoCameraStreamMainVideo,
		NoCameraStreamSecondVideo,
		NoCameraSoundMain,
		NoCameraSoundSecond,
		Failure,
		Disabled,
		// The messenger's server info skips it as not yet failed; nothing sets it
		ConnectionPending
	}
}
