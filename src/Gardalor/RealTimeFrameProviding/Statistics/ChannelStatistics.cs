using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.IpDevices;

namespace Gardalor.RealTimeFrameProviding.Statistics
{
	/// <summary>
	/// A snapshot of the statistics of a live channel's streams, one entry per stream type that has had frames.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ChannelStatistics
	{
		private readonly Dictionary<ChannelStreamTypes, StreamStatistics> _streams = new Dictionary<ChannelStreamTypes, StreamStatistics>();

		public ChannelStatistics()
		{
		}

		public ChannelStatistics(IEnumerable<StreamStatistics> streams)
		{
			foreach (var stream in streams)
				_streams[stream.StreamType] = stream;
		}

		public bool TryGetStreamStatistics(ChannelStreamTypes streamType, out StreamStatistics streamStatistics)
		{
			return _streams.TryGetValue(streamType, out streamStatistics);
		}
	}

	/// <summary>
	/// The averages of one stream: the frame interval, the byte rate over the whole window and over its last
	/// 5 seconds (bytes per second), the interval between independent frames (GOV) and the byte rate over whole
	/// GOVs. A value the frames seen do not give (too few frames, no second independent frame) is not known, and its
	/// TryGet returns false.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class StreamStatistics
	{
		private readonly double _avgFramesIntervalMs;
		private readonly double _avgFramesBitrate;
		private readonly double _avgFrameBitrate5Sec;
		private readonly double _avgGovIntervalMs;
		private readonly double _avgGovBitrate;
		private readonly StreamSizeStatistic _size;

		public StreamStatistics(ChannelStreamTypes streamType, double avgFramesIntervalMs, double avgFramesBitrate,
			double avgFrameBitrate5Sec, double avgGovIntervalMs, double avgGovBitrate, StreamSizeStatistic size)
		{
			StreamType = streamType;
			_avgFramesIntervalMs = avgFramesIntervalMs;
			_avgFramesBitrate = avgFramesBitrate;
			_avgFrameBitrate5Sec = avgFrameBitrate5Sec;
			_avgGovIntervalMs = avgGovIntervalMs;
			_avgGovBitrate = avgGovBitrate;
			_size = size;
		}

		public ChannelStreamTypes StreamType { get; }

		public bool TryGetAvgFramesIntervalMs(out double value) => TryGet(_avgFramesIntervalMs, out value);

		public bool TryGetAvgFramesBitrate(out double value) => TryGet(_avgFramesBitrate, out value);

		public bool TryGetAvgFrameBitrate5Sec(out double value) => TryGet(_avgFrameBitrate5Sec, out value);

		public bool TryGetAvgGovIntervalMs(out double value) => TryGet(_avgGovIntervalMs, out value);

		public bool TryGetAvgGovBitrate(out double value) => TryGet(_avgGovBitrate, out value);

		public bool TryGetStreamSize(out StreamSizeStatistic value)
		{
			value = _size;
			return value != null;
		}

		private static bool TryGet(double source, out double value)
		{
			value = double.IsNaN(source) ? 0 : source;
			return !double.IsNaN(source);
		}
	}

	/// <summary>
	/// The picture size of a stream's frames.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class StreamSizeStatistic
	{
		private readonly int _width;
		private readonly int _height;

		public StreamSizeStatistic(Int32Size size)
		{
			_width = size.Width;
			_height = size.Height;
		}

		public Int32Size Size => new Int32Size(_width, _height);
	}
}
