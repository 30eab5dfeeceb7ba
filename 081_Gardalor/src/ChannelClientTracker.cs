/*
 * Keeps, for each channel key, the client ids registered on it and the UTC time each was last
 * registered, with every access serialized on one lock. Registering adds or refreshes a client,
 * and unregistering removes one. PruneExpiredClients drops clients older than a threshold and
 * reports the channels left with no clients. Those channels, or any others, are then dropped with
 * RemoveChannel or RemoveEmptyChannels. A channel whose clients are all gone keeps its entry until
 * one of those two methods removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChannelSubscription = ChannelStreamKey;

public class ChannelClientTracker
    {
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Maps channel to an inner map of client id to last registration time; inner maps may be
        /// empty.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<ChannelSubscription, System.Collections.Generic.Dictionary<System.Guid, System.DateTime>> _clientsByChannel = new System.Collections.Generic.Dictionary<ChannelSubscription, System.Collections.Generic.Dictionary<System.Guid, System.DateTime>>();

    public void RegisterClient(ChannelSubscription channel, System.Guid clientId)
    {
            lock (_syncRoot)
            {
                // One timestamp serves both a first registration and a refresh.
                DateTime now = System.DateTime.UtcNow;
            	if (!_clientsByChannel.ContainsKey(channel))
            		_clientsByChannel.Add(channel, new System.Collections.Generic.Dictionary<System.Guid, System.DateTime>());
    
                if (!_clientsByChannel[channel].ContainsKey(clientId))
                    _clientsByChannel[channel].Add(clientId, now);
    
                // Runs for new and existing clients alike, so registering again moves the client's
                // time forward.
                _clientsByChannel[channel][clientId] = now;
            }
    }

    /// <summary>
    /// Unknown channels or clients are ignored; the channel entry stays even when its last client
    /// leaves.
    /// </summary>
    public void UnregisterClient(ChannelSubscription channel, System.Guid clientId)
    {
    	lock (_syncRoot)
    	{
    		if (!_clientsByChannel.ContainsKey(channel))
    			return;
    
    		if (!_clientsByChannel[channel].ContainsKey(clientId))
    			return;
            _clientsByChannel[channel].Remove(clientId);
        }
    }

    /// <summary>
    /// Drops the channel together with all its clients; an unknown channel is a no-op.
    /// </summary>
    public void RemoveChannel(ChannelSubscription channel)
    {
    	lock (_syncRoot)
    	{
    		if (!_clientsByChannel.ContainsKey(channel))
    			return;

    		_clientsByChannel.Remove(channel);
    	}
    }

    /// <summary>
    /// False both for an unknown channel and for one whose client map is empty.
    /// </summary>
    public bool HasClients(ChannelSubscription channel)
    {
    	lock (_syncRoot)
    	{
    		if (_clientsByChannel.ContainsKey(channel))
    			return _clientsByChannel[channel].Count > 0;
    		return false;
    	}
    }

    /// <summary>
    /// Removes clients whose time is strictly earlier than threshold, e.g. threshold 12:00:00
    /// removes 11:59:59 and keeps 12:00:00. It returns every channel empty after the pass,
    /// including ones already empty, without removing them. Stored times are UTC and the comparison
    /// ignores DateTime kind, so threshold should be UTC.
    /// </summary>
    public System.Collections.Generic.List<ChannelSubscription> PruneExpiredClients(System.DateTime threshold)
    {
    	lock (_syncRoot)
    	{
    		System.Collections.Generic.List<ChannelSubscription> list = new System.Collections.Generic.List<ChannelSubscription>();
    		foreach (ChannelSubscription provider in _clientsByChannel.Keys)
    		{
    			// The key snapshot allows removing from the inner map while looping; the outer map
    			// is not changed here.
    			foreach (System.Guid guid in System.Linq.Enumerable.ToList<System.Guid>(_clientsByChannel[provider].Keys))
    			{
    				if (_clientsByChannel[provider][guid] < threshold)
    					_clientsByChannel[provider].Remove(guid);
    			}
    			if (!System.Linq.Enumerable.Any<System.Collections.Generic.KeyValuePair<System.Guid, System.DateTime>>(_clientsByChannel[provider]))
    				list.Add(provider);
    		}
    		return list;
    	}
    }

    /// <summary>
    /// Returns a new list of channels with at least one client, built under the lock.
    /// </summary>
    public System.Collections.Generic.List<ChannelSubscription> GetActiveChannels()
    {
    	lock (_syncRoot)
    		return System.Linq.Enumerable.ToList<ChannelSubscription>(System.Linq.Enumerable.Select<System.Collections.Generic.KeyValuePair<ChannelSubscription, System.Collections.Generic.Dictionary<System.Guid, System.DateTime>>, ChannelSubscription>(System.Linq.Enumerable.Where<System.Collections.Generic.KeyValuePair<ChannelSubscription, System.Collections.Generic.Dictionary<System.Guid, System.DateTime>>>(_clientsByChannel, x => x.Value.Count > 0), x => x.Key));
    }

    public void RemoveEmptyChannels()
    {
    	lock (_syncRoot)
    	{
       		// Keys are copied first because removing from the outer map while enumerating it would
       		// throw.
       		foreach (ChannelSubscription key in System.Linq.Enumerable.ToList<ChannelSubscription>(_clientsByChannel.Keys))
       		{
       			if (!System.Linq.Enumerable.Any<System.Collections.Generic.KeyValuePair<System.Guid, System.DateTime>>(_clientsByChannel[key]))
       				_clientsByChannel.Remove(key);
    		}
    		
    	}
    }
}
