/*
 * Holds a list of (sample count, sample offset) pairs that can be created empty, read from a box
 * stream, or written back.
 */
using System.Collections.Generic;

public class CompositionOffsetBox : FullBox
{
	List<CompositionOffsetEntry> _entries;

	public CompositionOffsetBox() : base( 12, Mp4BoxTypes.ProgressiveDownloadInfoType )
	{
		Entries = new List<CompositionOffsetEntry>();
	}

	public CompositionOffsetBox( uint size, BoxStream stream ) : base( size, Mp4BoxTypes.ProgressiveDownloadInfoType, 0, stream )
	{
		// The box size less a 12-byte header, divided by 8 bytes per pair, gives the entry count.
		// For example, size 28 gives (28−12)/8 = 2 entries.
		var nEntries = ( size - 12 ) / 8;
		Entries = new List<CompositionOffsetEntry>( ( int )nEntries );
		for( int i = 0; i < nEntries; ++i )
		{
			var sampleCount = new CompositionOffsetEntry();
			sampleCount.SampleCount = stream.ReadUInt32();
			sampleCount.SampleOffset = stream.ReadUInt32();
			Entries.Add( sampleCount );
		}
	}

	/// <summary>
	/// Writes only the pairs, in list order, as two UInt32 values each.
	/// </summary>
	public override void WriteContent( BoxStream stream )
	{
		for( int i = 0; i < Entries.Count; ++i )
		{
			stream.WriteUInt32( Entries[i].SampleCount );
			stream.WriteUInt32( Entries[i].SampleOffset );
		}
	}

	public List<CompositionOffsetEntry> Entries 
	{
		get {return _entries; }
		set {_entries = value; }
	}
}

/// <summary>
/// A mutable pair of unsigned 32-bit values that the box reads and writes in this order: count,
/// then offset.
/// </summary>
public class CompositionOffsetEntry
{
	uint _sampleCount;
	uint _sampleOffset;

	public CompositionOffsetEntry()
	{
	}

	public CompositionOffsetEntry( uint sampleCount, uint sampleOffset )
	{
		SampleCount = sampleCount;
		SampleOffset = sampleOffset;
	}

	public uint SampleOffset
	{
		get {return _sampleOffset; }
		set {_sampleOffset = value; }
	}
	public uint SampleCount 
	{
		get {return _sampleCount; }
		set {_sampleCount = value; }
	}
}
