using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A channel's archive thinning: two layers, each keeping older video at a lower frame rate.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ArchiveThinningSettings
	{
		public ArchiveThinningLayerSettings Layer1 { get; set; }

		public ArchiveThinningLayerSettings Layer2 { get; set; }
	}

	/// <summary>
	/// One thinning layer: whether it is on, the archive depth in days it covers and the frame rate kept there.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ArchiveThinningLayerSettings
	{
		public bool LayerEnabled { get; set; }

		public double MinDeepnessInDays { get; set; }

		public double MaxDeepnessInDays { get; set; }

		public double RequiredFps { get; set; }
	}
}
