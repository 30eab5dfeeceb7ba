/*
 * Collects shelf state events by zone id for one report period, which is stored and exposed but
 * not checked against the events. A zone's first event creates its list. Looking up a known zone
 * returns the stored list itself, and an unknown zone gets a new empty list that is not stored.
 */
using System;
using System.Collections.Generic;
using ShelfFullness.Common.Events;

internal sealed class ShelfEventLog
{
	private readonly Dictionary<Guid, List<ShelfStateEvent>> shelfEventsDictionary_;

	private readonly DateTime dateFrom_;

	private readonly DateTime dateTo_;

	public ShelfEventLog( DateTime dateFrom, DateTime dateTo )
	{
		dateFrom_ = dateFrom;
		dateTo_ = dateTo;
		shelfEventsDictionary_ = new Dictionary<Guid, List<ShelfStateEvent>>();
	}

	public DateTime From
	{
		get { return dateFrom_; }
	}

	public DateTime To
	{
		get { return dateTo_; }
	}

	public void Add( ShelfStateEvent ev )
	{
		if ( !shelfEventsDictionary_.ContainsKey( ev.ZoneId ) )
		{
			shelfEventsDictionary_.Add( ev.ZoneId, new List<ShelfStateEvent>() );
		}

		shelfEventsDictionary_[ ev.ZoneId ].Add( ev );
	}

	public List<ShelfStateEvent> GetEventsFor( Guid zoneId )
	{
		if (shelfEventsDictionary_.ContainsKey(zoneId))
		{
			return shelfEventsDictionary_[zoneId];
		}

		return new List<ShelfStateEvent>();
	}
}
