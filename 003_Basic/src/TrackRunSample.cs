/*
 * Holds one sample's four per-run values; a track run reads or writes only those its flags enable,
 * leaving the others zero when parsed.
 */
using System;

public class TrackRunSample
{
	#region Construction

	public TrackRunSample()
	{
	}

	public TrackRunSample(UInt32 a, UInt32 b, UInt32 d, UInt32 f)
	{
		Duration = a;
		Size = b;
		Flags = d;
		CompositionOffset = f;
	}

	#endregion

	#region Properties

	public UInt32 CompositionOffset { get; set; }
	public UInt32 Duration { get; set; }
	public UInt32 Flags { get; set; }
	public UInt32 Size { get; set; }

	#endregion
}
