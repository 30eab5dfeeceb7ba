using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A camera placed on a plan: its channel and its place on the plan (in plan units).
	/// </summary>
	[Serializable]
	public class PlansCamera
	{
		public Guid channel_id { get; set; }

		public double abscissa { get; set; }

		public double ordinata { get; set; }

		/// <summary>Where the camera's picture lies on the plan; null where none is drawn.</summary>
		public CameraFieldOfView CameraFieldOfView { get; set; }
	}

	/// <summary>
	/// A passage from a plan to another one (a door, a staircase): its place on this plan, the plan it leads to and
	/// the passage of that plan it arrives at (id2 is that passage's id), and how long it takes, in minutes.
	/// </summary>
	[Serializable]
	public class PlansCoordLink
	{
		public Guid id { get; set; }

		public double abscissa { get; set; }

		public double ordinata { get; set; }

		public Guid target_plan { get; set; }

		public Guid id2 { get; set; }

		public double distance { get; set; }
	}
}
