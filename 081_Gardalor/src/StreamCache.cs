/*
 * Tracks, per stream key, the sessions watching it and the UTC time each was last touched, with
 * every method guarded by one lock. Touch adds or refreshes a session, and PruneBefore drops stale
 * sessions and reports the keys left empty, which RemoveEmptyStreams or RemoveStream can then
 * delete. HasEntries and GetActiveStreams count only keys holding at least one session.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class StreamCache
{

	private readonly object _lockObject = new object();
	/// <summary>
	/// Lookups by StreamKey match only when both the id and the stream type are equal.
	/// </summary>
	private readonly Dictionary<StreamKey, Dictionary<Guid, DateTime>> _liveStreamingList =
		new Dictionary<StreamKey, Dictionary<Guid, DateTime>>();

	/// <summary>
	/// The first call for a key creates its session map, and repeat calls only refresh the
	/// timestamp.
	/// </summary>
	public void Touch(StreamKey c, Guid session)
	{
		lock (_lockObject)
		{
			var utcNow = DateTime.UtcNow;
			if (!_liveStreamingList.ContainsKey(c))
			{
				_liveStreamingList.Add(c, new Dictionary<Guid, DateTime>());
			}
			if (!_liveStreamingList[c].ContainsKey(session))
			{
				_liveStreamingList[c].Add(session, utcNow);
			}
			_liveStreamingList[c][session] = utcNow;
		}
	}

	public void RemoveLiveStreaming(StreamKey c, Guid session)
	{
		lock (_lockObject)
		{
			if (!_liveStreamingList.ContainsKey(c))
			{
				return;
			}
			if (!_liveStreamingList[c].ContainsKey(session))
			{
				return;
			}
			_liveStreamingList[c].Remove(session);
		}
	}

	public void RemoveStream(StreamKey c)
	{
		lock (_lockObject)
		{
			if (!_liveStreamingList.ContainsKey(c))
			{
				return;
			}
			_liveStreamingList.Remove(c);
		}
	}

	public bool HasEntries(StreamKey c)
	{
		lock (_lockObject)
		{
			return _liveStreamingList.ContainsKey(c) && _liveStreamingList[c].Count > 0;
		}
	}

	/// <summary>
	/// Sessions strictly older than the cutoff are removed, and keys whose maps are now empty are
	/// returned but left in the outer map.
	/// </summary>
	public List<StreamKey> PruneBefore(DateTime utcTimeout)
	{
		lock (_lockObject)
		{
			var expiredList = new List<StreamKey>();

			foreach (var channel in _liveStreamingList.Keys)
			{
				// The key snapshot allows removal during the loop, since changing a dictionary
				// while enumerating it throws.
				foreach (var session in _liveStreamingList[channel].Keys.ToList())
				{
					if (_liveStreamingList[channel][session] < utcTimeout)
					{
						_liveStreamingList[channel].Remove(session);
					}
				}

				if (!_liveStreamingList[channel].Any())
				{
					expiredList.Add(channel);
				}
			}

			return expiredList;
		}
	}

	public List<StreamKey> GetActiveStreams()
	{
		lock(_lockObject)
		{
			return _liveStreamingList.Where(x => x.Value.Count > 0).Select(x => x.Key).ToList();
		}
	}

	public  void RemoveEmptyStreams()
	{
		lock (_lockObject)
		{
			foreach (var key in _liveStreamingList.Keys.ToList())
			{
				if (!_liveStreamingList[key].Any())
				{
					_liveStreamingList.Remove(key);
				}
			}
		}
	}

}
