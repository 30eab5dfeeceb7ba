using System;
using Alrelin.ZalraRo.Lib;

namespace Gardalor.Archiving.InteractiveSearch
{
	/// <summary>
	/// The tracker part of an archive search: the tracks that cross a line. The line runs from (Left, Top) to
	/// (Right, Bottom), in parts of the frame (0..1) like the search's place; the tripwire's DetectionRequest holds
	/// the same line in the tracker's whole units. Mode: the crossings counted (LineCrossBoth, or one direction:
	/// LineCrossDir1, LineCrossDir2).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class TrackerSearchParams
	{
		public double Left;
		public double Top;
		public double Right;
		public double Bottom;

		public RequestMode Mode;
	}
}
