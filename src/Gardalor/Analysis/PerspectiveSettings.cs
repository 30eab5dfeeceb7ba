using System;

namespace Gardalor.Analysis
{
	/// <summary>
	/// Camera perspective given by two samples: an object is H1 high at frame height Y1 and H2 high
	/// at Y2 (PerspectiveModel draws its size curve through them).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class PerspectiveSettings
	{
		public double H1 { get; set; }
		public double H2 { get; set; }
		/// <summary>Where across the frame the samples stand (the settings imported from outside give them).</summary>
		public double X1 { get; set; }
		public double X2 { get; set; }
		public double Y1 { get; set; }
		public double Y2 { get; set; }
	}

	/// <summary>
	/// The older form of the perspective samples (see PerspectiveSettings).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class BasePerspectiveInitialiseSettings
	{
		public double H1 { get; set; }
		public double H2 { get; set; }
		public double Y1 { get; set; }
		public double Y2 { get; set; }
	}
}
