using System;
using System.Collections.Generic;

namespace Gardalor.Tour
{
	/// <summary>
	/// A PTZ camera's tour: the presets it goes through in order, each held for its interval.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class PtzTour
	{
		public Guid Id { get; set; }

		public string Name { get; set; }

		public List<PtzTourState> States { get; set; } = new List<PtzTourState>();
	}

	/// <summary>
	/// One step of a tour: the preset number and how long the camera stays there (seconds).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class PtzTourState
	{
		public int PresetNum { get; set; }

		public int StayingInterval { get; set; }
	}
}
