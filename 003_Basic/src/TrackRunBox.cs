/*
 * Parses and builds a track run box: a sample count, an optional data offset and first-sample
 * flags, then one record per sample holding only the fields its flag bits enable. Reading and
 * writing visit these fields in the same order, and a box built from values grows through the Size
 * getter as samples are added.
 */
using System;
using System.Collections.Generic;

public class TrackRunBox : FullBox
{
	public const UInt32 DataOffsetFlag = 1;
	public const UInt32 FirstSampleFlagsFlag = 4;
	public const UInt32 CompositionOffsetFlag = 1 << 11;
	public const UInt32 SampleDurationFlag = 1 << 8;
	public const UInt32 SampleFlagsFlag = 1 << 10;
	public const UInt32 SampleSizeFlag = 1 << 9;

	#region Construction

	public TrackRunBox(UInt32 a, BoxStream b)
		:base(a, Mp4BoxTypes.TrackRunType, 0, b)
	{
		// The count is read before the optional fields and bounds the sample loop.
		var c = b.ReadUInt32();

		if ((Flags & DataOffsetFlag) != 0)
			DataOffset = (Int32)b.ReadUInt32();
		if ((Flags & FirstSampleFlagsFlag) != 0)
			_firstSampleFlags = b.ReadUInt32();

		Samples = new List<TrackRunSample>();

		for (var d = 0; d < c; d++)
		{
			Samples.Add(new TrackRunSample());

			if ((Flags & SampleDurationFlag) != 0)
				Samples[d].Duration = b.ReadUInt32();
			if ((Flags & SampleSizeFlag) != 0)
				Samples[d].Size = b.ReadUInt32();
			if ((Flags & SampleFlagsFlag) != 0)
				Samples[d].Flags = b.ReadUInt32();
			if ((Flags & CompositionOffsetFlag) != 0)
				Samples[d].CompositionOffset = b.ReadUInt32();
		}
	}

	/// <summary>
	/// Starts at 16 bytes, the 12-byte full-box header plus the sample count, and adds 4 for each
	/// of the data offset and first-sample flags that a enables.
	/// </summary>
	public TrackRunBox(UInt32 a, Int32 b, UInt32 d)
		:base(16, Mp4BoxTypes.TrackRunType, 0, 0u, a)
	{
		DataOffset = b;
		_firstSampleFlags = d;
		if ((Flags & DataOffsetFlag) != 0)
			Size += 4u;
		if ((Flags & FirstSampleFlagsFlag) != 0)
			Size += 4u;

		Samples = new List<TrackRunSample>();
	}

	#endregion

	#region Methods

	public override void WriteContent(BoxStream a)
	{
		a.WriteUInt32((UInt32)Samples.Count);
		if ((Flags & DataOffsetFlag) != 0)
			a.WriteUInt32((UInt32)DataOffset);
		if ((Flags & FirstSampleFlagsFlag) != 0)
			a.WriteUInt32(_firstSampleFlags);

		for (var b = 0; b < Samples.Count; b++)
		{
			if ((Flags & SampleDurationFlag) != 0)
				a.WriteUInt32(Samples[b].Duration);
			if ((Flags & SampleSizeFlag) != 0)
				a.WriteUInt32(Samples[b].Size);
			if ((Flags & SampleFlagsFlag) != 0)
				a.WriteUInt32(Samples[b].Flags);
			if ((Flags & CompositionOffsetFlag) != 0)
				a.WriteUInt32(Samples[b].CompositionOffset);
		}
	}

	#endregion

	#region Properties
	
	public Int32 DataOffset { get; private set; }
	public List<TrackRunSample> Samples { get; private set; }
	public UInt32 _firstSampleFlags { get; private set; }

	public Int32 SampleCount { get { return Samples.Count; } }
	
	public override UInt32 Size
	{
		get
		{
			// Adds per-sample bytes only while base.Size still equals the header-only size, so a
			// parsed box keeps the size it was read with; example: data offset, duration and size
			// flags with 3 samples give 20 + 3*2*4 = 44.
			if (base.Size != 16u + ((Flags & DataOffsetFlag) != 0 ? 4u : 0u) + ((Flags & FirstSampleFlagsFlag) != 0 ? 4u : 0u) || Samples == null || Samples.Count == 0)
				return base.Size;

			Int32 c = 0;

			if ((Flags & SampleDurationFlag) != 0)
				++c;
			if ((Flags & SampleSizeFlag) != 0)
				++c;
			if ((Flags & SampleFlagsFlag) != 0)
				++c;
			if ((Flags & CompositionOffsetFlag) != 0)
				++c;

			return base.Size + (UInt32)(Samples.Count * c * 4);
		}
		protected set
		{
			base.Size = value;
		}
	}

	#endregion
}
