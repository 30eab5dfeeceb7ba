/*
 * Holds a zone's display name, an id and the underlying shelf zone, all fixed at construction. The
 * report builder looks zones up by the inner zone's id, not by this id.
 */
using System;
using Gardalor;
using ShelfFullness.Common;

internal class ZoneDescription : IChannelContentDescription, ISecObjectOrChanelDescription
{
	private readonly string _name;
	private readonly Guid _id;
	private readonly ShelfFullnessZone _zone;

	internal ZoneDescription( string name, Guid id, ShelfFullnessZone zone )
	{
		_name = name;
		_id = id;
		_zone = zone;
	}

	public string Name
	{
		get { return _name; }
	}

	public Guid Id
	{
		get { return _id; }
	}

	public ShelfFullnessZone Zone
	{
		get { return _zone; }
	}
}
