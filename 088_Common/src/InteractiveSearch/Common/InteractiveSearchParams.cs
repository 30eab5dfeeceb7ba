using System;
using System.Collections.Generic;

namespace Gardalor.Archiving.InteractiveSearch
{
	/// <summary>
	/// What an archive search looks for; ChannelParams: the channels searched, one entry a channel.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class InteractiveSearchParams : Gardalor.Search.SearchParams
	{
		public List<InteractiveSearchChannelParams> ChannelParams { get; set; }

		public InteractiveSearchParams()
		{
		}

		/// <summary>A copy of another search with lists of its own (written from 088's cross-camera step processor,
		/// which cuts each copy down to one channel and its own examples).</summary>
		public InteractiveSearchParams(InteractiveSearchParams other)
		{
			fromTime = other.fromTime;
			toTime = other.toTime;
			objectsNum = other.objectsNum;
			ChannelParams = new List<InteractiveSearchChannelParams>(other.ChannelParams ?? new List<InteractiveSearchChannelParams>());
			forward = other.forward;
			place = other.place;
			minSizeW = other.minSizeW;
			minSizeH = other.minSizeH;
			maxSizeW = other.maxSizeW;
			maxSizeH = other.maxSizeH;
			TrackerSearchParams = other.TrackerSearchParams;
			FramePartType = other.FramePartType;
			IndexatorSearchParams ip = other.IndexatorParams;
			if (ip != null)
				IndexatorParams = new IndexatorSearchParams
				{
					FormatId = ip.FormatId,
					DeserializedPatternIndexes = new List<AbstractIndex>(ip.DeserializedPatternIndexes),
					ObjectPatterns = new List<IndexatorPattern>(ip.ObjectPatterns),
					TypeOfObjects = new List<Gardalor.Analysis.PossibleClasses>(ip.TypeOfObjects),
					SearchCondition = ip.SearchCondition,
					Threshold = ip.Threshold,
					StrongSearch = ip.StrongSearch,
					IsInterCameraSearch = ip.IsInterCameraSearch,
					comparerParams = ip.comparerParams
				};
		}

		/// <summary>Searching forward in time from fromTime (true) or back from toTime.</summary>
		public bool forward;

		/// <summary>The part of the frame (0..1) the objects are looked for in; the whole frame by default.</summary>
		public System.Windows.Rect place = new System.Windows.Rect(0, 0, 1, 1);

		/// <summary>The objects' size limits (parts of the frame); none by default.</summary>
		public double minSizeW;
		public double minSizeH;
		public double maxSizeW = 1;
		public double maxSizeH = 1;

		/// <summary>The indexator part of the search (null: none).</summary>
		public IndexatorSearchParams IndexatorParams;

		/// <summary>The tracker part of the search: tracks that cross a line (null: none).</summary>
		public TrackerSearchParams TrackerSearchParams;

		/// <summary>What is searched for: the motion objects (by default) or the archive's frame parts (088's InteractiveSearchWorker).</summary>
		public FramePartType FramePartType;
	}

	/// <summary>What an interactive search finds (written from 088's InteractiveSearchWorker).</summary>
	public enum FramePartType
	{
		MovingObject,
		Frame
	}

	/// <summary>
	/// One channel of an archive search.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class InteractiveSearchChannelParams
	{
		public Guid Channel { get; set; }

		/// <summary>The channel's own time range.</summary>
		public DateTime FromTime { get; set; }
		public DateTime ToTime { get; set; }

		/// <summary>The object found last at FromTime: a continued search goes on after it (Guid.Empty: none).</summary>
		public Guid StartObject { get; set; }
	}
}
