/*
 * Tracks live decoders with their megapixel rate objects, decoders and sessions that failed
 * synchronously, closed-session rates and per-decoder balance types, and answers aggregate
 * questions over them. Each public method except the constructor takes one shared lock, and the
 * private helpers are only called from inside it. AddDecoder registers a rate object, UpdateRate
 * stamps fresh values on every decoder of a channel, and closed-session figures fill in for
 * channels with no live decoder. Freshness compares the seconds since LastUpdateTime with the
 * constructor's threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeTec.DecodingServer.ClientSide.Dxva;

// ReSharper disable InconsistentlySynchronizedField
// ReSharper disable ConvertIfStatementToConditionalTernaryExpression
// ReSharper disable ConvertIfStatementToReturnStatement
// ReSharper disable ConvertClosureToMethodGroup

class DecoderLoggingHelper
{
	/// <summary>
	/// Age limit compared against FrameRateHelper.DiffInSeconds of each LastUpdateTime; it
	/// separates recent, outdated and expired closed-session entries.
	/// </summary>
	private readonly double _mMinValueToBePrinted;
	private readonly object _manageDecoderLock = new object();
	private readonly List<Decoder> _failedSynchronousDecoders = new List<Decoder>();
	private readonly List<ChannelStreamKey> _failedSynchronousSessions = new List<ChannelStreamKey>();
	private readonly Dictionary<Decoder, MegapixelRate> _statistics = new Dictionary<Decoder, MegapixelRate>();
	private readonly Dictionary<ChannelStreamKey, MegapixelRate> _statisticsForClosedSessions = new Dictionary<ChannelStreamKey, MegapixelRate>();
	private readonly Dictionary<Decoder, BalanceType> _balanceTypes = new Dictionary<Decoder, BalanceType>();

	public int SessionCount()
	{
		// Counts distinct channels among live decoders plus closed-session entries; two decoders
		// on channel A and one closed session give 2.
		lock (_manageDecoderLock)
			return AllSessions().Count + _statisticsForClosedSessions.Count;
	}

	public DecoderLoggingHelper(double aMinValueToBePrinted)
	{
		_mMinValueToBePrinted = aMinValueToBePrinted;
	}

	public List<Decoder> GetDecoders()
	{
		lock (_manageDecoderLock)
			return _statistics.Keys.ToList();
	}

	public List<Decoder> GetFailedSynchronousDecoders()
	{
		lock (_manageDecoderLock)
            return _failedSynchronousDecoders.ToList();
	}

	public List<Decoder> GetOutdatedDecoders()
	{
		lock (_manageDecoderLock)
			return _statistics.Where(
				p => IsOutdatedDecoder(p)).Select(
				pair => pair.Key)
				.ToList();
	}

	public void SetBalanceType(Decoder aDecoder, BalanceType balanceType)
	{
		lock (_manageDecoderLock)
			_balanceTypes[aDecoder] = balanceType;
	}

	public void AddFailedSynchronousDecoder(Decoder aDecoder)
	{
		lock (_manageDecoderLock)
			_failedSynchronousDecoders.Add(aDecoder);
	}

	public void RemoveFailedSynchronousDecoder(Decoder aDecoder)
	{
		lock (_manageDecoderLock)
		{
			_failedSynchronousDecoders.Remove(aDecoder);
			_balanceTypes.Remove(aDecoder);
		}
	}

	public void AddDecoder(Decoder aDecoder, MegapixelRate aDecodingStatistics)
	{
		lock (_manageDecoderLock)
		{
			// Dictionary.Add throws if this decoder is already registered.
			_statistics.Add(aDecoder, aDecodingStatistics);
			// The channel has a live decoder again, so its closed-session figure is dropped and is
			// not summed alongside it in TotalDecodingRate.
			_statisticsForClosedSessions.Remove(aDecoder.ChannelSize.Channel);
		}
	}

	public void RemoveDecoder(Decoder aDecoder)
	{
		lock (_manageDecoderLock)
		{
			_statistics.Remove(aDecoder);
			// Clears the balance type too, so later relevance checks do not see a stale GpuToCpu
			// mark.
			_balanceTypes.Remove(aDecoder);
		}
	}

	public void AddFailedSynchronousSession(ChannelStreamKey aSession)
	{
		lock (_manageDecoderLock)
		{
			// Keeps each session at most once, so the list does not grow on repeated reports.
			if (!_failedSynchronousSessions.Contains(aSession))
				_failedSynchronousSessions.Add(aSession);
		}
	}

	public void AddStatisticsForClosedSession(ChannelStreamKey aSession, MegapixelRate aStatistics)
	{
		lock (_manageDecoderLock)
			_statisticsForClosedSessions[aSession] = aStatistics;
	}

	public void UpdateRate(ChannelSizeKey aSession, double aMegapixels, double aPixelRate)
	{
		var lambda = new Lambda {MStream = aSession};

		lock (_manageDecoderLock)
		{
			// Every decoder on the same channel receives the same values; the rate objects are
			// changed in place, so callers holding them see the update.
			foreach (var item in _statistics.Where(lambda.AboutThisStream))
			{
				item.Value.PixelRate = aPixelRate;
				item.Value.Megapixels = aMegapixels;
				item.Value.LastUpdateTime = DateTime.UtcNow;
			}
		}
	}

	public void RemoveOldStatisticsForClosedSession()
	{
		// Keys are copied into a list first because the dictionary cannot be modified while it is
		// being enumerated.
		lock (_manageDecoderLock)
			_statisticsForClosedSessions
				.Where(item => IsOutdatedClosedSession(item))
				.Select(item => item.Key)
				.ToList()
				.ForEach(key => RemoveStatisticsForClosedSession(key));
	}

	public bool IsRelevantCpuSession(ChannelStreamKey aSession)
	{
		var lambda = new Lambda1 {MStream = aSession, _mThis = this};

		lock (_manageDecoderLock)
		{
			// A session counts for the CPU if it failed synchronously or if one of its decoders
			// was marked GpuToCpu.
			if (_failedSynchronousSessions.Any(lambda.EqualsStream))
				return true;
			if (_statistics.Keys.Any(lambda.FromThisSessionGpuToCpu))
				return true;
			return false;
		}
	}

	public bool IsRelevantGpuSession(ChannelStreamKey aSession)
	{
		var lambda = new Lambda2
		{
			MStream = aSession,
			_mThis = this
		};
		lock (_manageDecoderLock)
		{
			// A session counts for the GPU if it has a decoder not marked GpuToCpu, or if
			// closed-session statistics remain for it.
			if (_statistics.Keys.Any(lambda.FromThisSession))
				return true;
			if (_statisticsForClosedSessions.ContainsKey(lambda.MStream))
				return true;
			return false;
		}
	}

	public double TotalDecodingRate()
	{
		lock (_manageDecoderLock)
			return RecentSessions().Sum(item => item.Value.Megapixels) +
			       _statisticsForClosedSessions.Sum(item => item.Value.Megapixels);
	}

	public double AveragePixelRate()
	{
		lock (_manageDecoderLock)
		{
			var sessions = RecentSessions();
			// Returns 0 for no recent sessions because Average throws on an empty sequence.
			if (false == sessions.Any())
				return 0.0;
			return sessions.Average(pair => pair.Value.PixelRate);
		}
	}

	List<KeyValuePair<Decoder, MegapixelRate>> AllSessions()
	{
		// Keeps the first pair per channel, so a channel with several decoders contributes one
		// entry.
		return _statistics
			.GroupBy(pair => pair.Key.ChannelSize.Channel)
			.Select(pairs => pairs.First())
			.ToList();
	}

	List<KeyValuePair<Decoder, MegapixelRate>> RecentSessions()
	{
		return _statistics
			.Where(pair => IsRecentDecoder(pair))
			.GroupBy(pair => pair.Key.ChannelSize.Channel)
			.Select(pairs => pairs.First())
			.ToList();
	}

	bool IsOutdatedDecoder(KeyValuePair<Decoder, MegapixelRate> aPair)
	{
		// Strict comparison: an entry exactly at the threshold is neither outdated here nor recent
		// in IsRecentDecoder.
		return FrameRateHelper.DiffInSeconds(aPair.Value.LastUpdateTime) > _mMinValueToBePrinted;
	}

	bool IsOutdatedClosedSession(KeyValuePair<ChannelStreamKey, MegapixelRate> aPair)
	{
		return FrameRateHelper.DiffInSeconds(aPair.Value.LastUpdateTime) > _mMinValueToBePrinted;
	}

	private void RemoveStatisticsForClosedSession(ChannelStreamKey key)
	{
		_statisticsForClosedSessions.Remove(key);
	}

	bool IsRecentDecoder(KeyValuePair<Decoder, MegapixelRate> aPair)
	{
		return FrameRateHelper.DiffInSeconds(aPair.Value.LastUpdateTime) < _mMinValueToBePrinted;
	}

	/// <summary>
	/// Holds the captured session and owner for the predicates IsRelevantCpuSession passes to Any.
	/// </summary>
	private sealed class Lambda1
	{
		public ChannelStreamKey MStream;
		public DecoderLoggingHelper _mThis;

		public bool EqualsStream(ChannelStreamKey pair)
		{
			return pair.Equals(MStream);
		}

		public bool FromThisSessionGpuToCpu(Decoder key)
		{
			// Matches on channel and requires this exact decoder to have the GpuToCpu balance
			// type.
			return key.ChannelSize.Channel.Equals(MStream) &&
			       _mThis._balanceTypes.Any(t => t.Key.Equals(key) && (t.Value == BalanceType.GpuToCpu));
		}
	}

	private sealed class Lambda
	{
		public ChannelSizeKey MStream;

		public bool AboutThisStream(KeyValuePair<Decoder, MegapixelRate> pair)
		{
			// Compares only the channel part, so decoders of any size on that channel match.
			return pair.Key.ChannelSize.Channel.Equals(MStream.Channel);
		}
	}

	private sealed class Lambda2
	{
		public ChannelStreamKey MStream;
		public DecoderLoggingHelper _mThis;

		public bool FromThisSession(Decoder key)
		{
			// Inverse of the GpuToCpu test in Lambda1: a decoder on the channel counts only while
			// not marked GpuToCpu.
			return key.ChannelSize.Channel.Equals(MStream) &&
			       !_mThis._balanceTypes.Any(t => t.Key.Equals(key) && (t.Value == BalanceType.GpuToCpu));
		}
	}
}
