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

		/// <summary>A copy of another search with lists of its own (used by 088's cross-camera step processor,
		/// which cuts each copy down to one channel and its own examples).</summary>
		/// <summary>A whole search in one call (used by 107's CrossCameraStartLinkFinder, 019's and 065's
		/// searches): what is found, the time range, the part of the frame, the objects' size limits (parts of the frame:
		/// least and most width, least and most height), how many, the channels, the tracker part, the direction and the
		/// indexator part. The 13th and 14th arguments are kept by no field (every caller passes true/false and null).</summary>
		public InteractiveSearchParams(FramePartType framePartType, DateTime fromTime, DateTime toTime, System.Windows.Rect place,
			double minSizeW, double maxSizeW, double minSizeH, double maxSizeH, int objectsNum,
			List<InteractiveSearchChannelParams> channelParams, TrackerSearchParams trackerSearchParams, bool forward,
			bool unusedFlag, object unusedParams, IndexatorSearchParams indexatorParams)
		{
			FramePartType = framePartType;
			this.fromTime = fromTime;
			this.toTime = toTime;
			this.place = place;
			this.minSizeW = minSizeW;
			this.maxSizeW = maxSizeW;
			this.minSizeH = minSizeH;
			this.maxSizeH = maxSizeH;
			this.objectsNum = objectsNum;
			ChannelParams = channelParams;
			TrackerSearchParams = trackerSearchParams;
			this.forward = forward;
			IndexatorParams = indexatorParams;
		}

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

	/// <summary>What an interactive search finds (used by 088's InteractiveSearchWorker).</summary>
	public enum FramePartType
	{
		MovingObject,
		Frame,
		// The indexed frame parts (their objects' indexes): 107's CrossCameraStartLinkFinder searches them (a value of its own).
		Index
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
