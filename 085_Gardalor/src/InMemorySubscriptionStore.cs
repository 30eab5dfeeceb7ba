using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

/// <summary>
/// Every operation takes the same lock, so item lists are never read and changed at once.
/// </summary>
internal class InMemorySubscriptionStore : IChannelItemRegistry
{
	private readonly object _syncRoot = new object();

	private readonly Dictionary<Guid, List<ChannelItem>> _itemsByChannel = new Dictionary<Guid, List<ChannelItem>>();

	public void AddItem( Guid cameraId, ChannelItem key )
	{
		lock ( _syncRoot )
		{
			List<ChannelItem> keys;
			if ( !_itemsByChannel.TryGetValue( cameraId, out keys ) )
			{
				keys = new List<ChannelItem>();
				_itemsByChannel.Add( cameraId, keys );
			}
			keys.Add( key );
		}
	}

	public void RemoveItem( Guid cameraId, ChannelItem key )
	{
		lock ( _syncRoot )
		{
			List<ChannelItem> keys;
			// Removing from an unknown channel still creates an empty entry for it.
			if ( !_itemsByChannel.TryGetValue( cameraId, out keys ) )
			{
				keys = new List<ChannelItem>();
				_itemsByChannel.Add( cameraId, keys );
			}
			keys.Remove( key );
		}
	}

	public ReadOnlyCollection<ChannelItem> GetItems( Guid cameraId )
	{
		lock ( _syncRoot )
		{
			List<ChannelItem> keys;
			// Reading an unknown channel also adds an empty entry, so the map grows with every new
			// id queried.
			if ( !_itemsByChannel.TryGetValue( cameraId, out keys ) )
			{
				keys = new List<ChannelItem>();
				_itemsByChannel.Add( cameraId, keys );
			}
			// Copies the list inside the lock so callers can enumerate it while others add or
			// remove.
			return new ReadOnlyCollection<ChannelItem>( keys.ToList() );
		}
	}
}
