/*
 * Keeps a per-Guid list of StreamDescription entries in a dictionary, and every member takes the
 * same lock before touching it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

internal class InMemorySubscriptionStore : IChannelItemRegistry
{
	private readonly object _syncRoot = new object();

	/// <summary>
	/// An entry is created on first access by any of the three methods, so unknown ids gain an
	/// empty list.
	/// </summary>
	private readonly Dictionary<Guid, List<StreamDescription>> _itemsByChannel = new Dictionary<Guid, List<StreamDescription>>();

	/// <summary>
	/// Duplicates are kept: adding the same key twice stores it twice.
	/// </summary>
	public void AddItem( Guid cameraId, StreamDescription key )
	{
		lock ( _syncRoot )
		{
			List<StreamDescription> keys;
			if ( !_itemsByChannel.TryGetValue( cameraId, out keys ) )
			{
				keys = new List<StreamDescription>();
				_itemsByChannel.Add( cameraId, keys );
			}
			keys.Add( key );
		}
	}

	public void RemoveItem( Guid cameraId, StreamDescription key )
	{
		lock ( _syncRoot )
		{
			List<StreamDescription> keys;
			if ( !_itemsByChannel.TryGetValue( cameraId, out keys ) )
			{
				keys = new List<StreamDescription>();
				_itemsByChannel.Add( cameraId, keys );
			}
			// List.Remove drops only the first equal entry, so one duplicate remains after a
			// single call.
			keys.Remove( key );
		}
	}

	public ReadOnlyCollection<StreamDescription> GetItems( Guid cameraId )
	{
		lock ( _syncRoot )
		{
			List<StreamDescription> keys;
			if ( !_itemsByChannel.TryGetValue( cameraId, out keys ) )
			{
				keys = new List<StreamDescription>();
				_itemsByChannel.Add( cameraId, keys );
			}
			// Copies under the lock, so later adds or removes do not appear in the returned
			// collection.
			return new ReadOnlyCollection<StreamDescription>( keys.ToList() );
		}
	}
}
