using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor.Config;
using Gardalor.IpDevices;

namespace Gardalor.RealTimeFrameProviding.Statistics
{
	/// <summary>
	/// Fills the statistics of the server's live channels: once a second it computes each channel's statistics from
	/// the frames its collector took in, for the enabled channels the configuration binds to the server (its own and
	/// those reserved on it), and forgets the collectors of other channels. Until it runs, a channel's statistics
	/// stay empty.
	/// </summary>
	public sealed class StreamStatisticsUpdater : IDisposable
	{
		private const int UpdatePeriodMs = 1000;

		private readonly Guid _serverId;

		private readonly Func<CommonConfig> _configProvider;

		private readonly object _updateLock = new object();

		private Timer _timer;

		public StreamStatisticsUpdater(Guid serverId, Func<CommonConfig> configProvider)
		{
			_serverId = serverId;
			_configProvider = configProvider;
			_timer = new Timer(state => Update(), null, UpdatePeriodMs, UpdatePeriodMs);
		}

		public StreamStatisticsUpdater(IChannelBindingSource bindingSource, Guid serverId, Func<CommonConfig> configProvider)
			: this(serverId, configProvider)
		{
		}

		public void Terminate()
		{
			Interlocked.Exchange(ref _timer, null)?.Dispose();
		}

		public void Dispose()
		{
			Terminate();
		}

		private void Update()
		{
			if (!Monitor.TryEnter(_updateLock))
				return;
			try
			{
				var config = _configProvider();
				if (config == null)
					return;
				var channelIds = config.ChannelsConfig.SecChannels
					.Where(channel => !channel.IsDisabled)
					.Where(channel => config.ChannelsBindings.TryGetValue(channel.Id, out var bindings)
						&& (bindings.ServerId == _serverId || bindings.ReservedServerId == _serverId))
					.Select(channel => channel.Id);
				ChannelStatisticsCollector.UpdateChannels(channelIds, DateTime.UtcNow);
			}
			catch (Exception ex)
			{
				LoggerFactory.LogError(ex, "Stream statistics update failed");
			}
			finally
			{
				Monitor.Exit(_updateLock);
			}
		}
	}

	/// <summary>
	/// The frames a live channel received in the last 30 seconds, per stream type (arrival time, size in bytes,
	/// whether the frame is independent), and the statistics last computed from them.
	/// </summary>
	public sealed class ChannelStatisticsCollector
	{
		private const double WindowSeconds = 30;

		private const double ShortWindowSeconds = 5;

		private static readonly ConcurrentDictionary<Guid, ChannelStatisticsCollector> Collectors =
			new ConcurrentDictionary<Guid, ChannelStatisticsCollector>();

		private readonly Dictionary<ChannelStreamTypes, List<FrameSample>> _samples = new Dictionary<ChannelStreamTypes, List<FrameSample>>();

		private volatile ChannelStatistics _statistics = new ChannelStatistics();

		public static ChannelStatisticsCollector ForChannel(Guid channelId)
		{
			return Collectors.GetOrAdd(channelId, id => new ChannelStatisticsCollector());
		}

		public ChannelStatistics Statistics => _statistics;

		public void AddFrame(ChannelStreamTypes streamType, DateTime time, int length, bool isIndependent)
		{
			lock (_samples)
			{
				if (!_samples.TryGetValue(streamType, out var samples))
					_samples[streamType] = samples = new List<FrameSample>();
				samples.Add(new FrameSample(time, length, isIndependent));
				// Frames older than the window go at once, so the samples stay bounded while no updater runs.
				var expired = samples.FindIndex(sample => (time - sample.Time).TotalSeconds <= WindowSeconds);
				if (expired > 0)
					samples.RemoveRange(0, expired);
			}
		}

		/// <summary>
		/// Computes the statistics of the given channels and drops the collectors of all others.
		/// </summary>
		internal static void UpdateChannels(IEnumerable<Guid> channelIds, DateTime now)
		{
			var ids = new HashSet<Guid>(channelIds);
			foreach (var channelId in Collectors.Keys.Where(id => !ids.Contains(id)).ToList())
				Collectors.TryRemove(channelId, out _);
			foreach (var channelId in ids)
				if (Collectors.TryGetValue(channelId, out var collector))
					collector.Update(now);
		}

		private void Update(DateTime now)
		{
			var streams = new List<StreamStatistics>();
			lock (_samples)
			{
				foreach (var pair in _samples)
				{
					pair.Value.RemoveAll(sample => (now - sample.Time).TotalSeconds > WindowSeconds);
					streams.Add(Compute(pair.Key, pair.Value, now));
				}
			}
			_statistics = new ChannelStatistics(streams);
		}

		private static StreamStatistics Compute(ChannelStreamTypes streamType, List<FrameSample> samples, DateTime now)
		{
			double framesInterval = double.NaN, framesBitrate = double.NaN, govInterval = double.NaN, govBitrate = double.NaN;
			if (samples.Count >= 2)
			{
				var span = (samples[samples.Count - 1].Time - samples[0].Time).TotalMilliseconds;
				framesInterval = span / (samples.Count - 1);
				if (span > 0)
					framesBitrate = samples.Skip(1).Sum(sample => (double)sample.Length) / (span / 1000);
			}
			var independent = samples.Select((sample, index) => new { sample, index }).Where(x => x.sample.IsIndependent).ToList();
			if (independent.Count >= 2)
			{
				var first = independent[0];
				var last = independent[independent.Count - 1];
				var span = (last.sample.Time - first.sample.Time).TotalMilliseconds;
				govInterval = span / (independent.Count - 1);
				if (span > 0)
					govBitrate = samples.Skip(first.index).Take(last.index - first.index).Sum(sample => (double)sample.Length) / (span / 1000);
			}
			// A stream that stopped sending shows a byte rate of 0 over the last 5 seconds.
			var bitrate5Sec = samples.Where(sample => (now - sample.Time).TotalSeconds <= ShortWindowSeconds)
				.Sum(sample => (double)sample.Length) / ShortWindowSeconds;
			return new StreamStatistics(streamType, framesInterval, framesBitrate, bitrate5Sec, govInterval, govBitrate, null);
		}

		private struct FrameSample
		{
			public FrameSample(DateTime time, int length, bool isIndependent)
			{
				Time = time;
				Length = length;
				IsIndependent = isIndependent;
			}

			public DateTime Time { get; }

			public int Length { get; }

			public bool IsIndependent { get; }
		}
	}
}
