using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A motion detection zone of a channel (SecChannel.Zones): its id, its name and the smallest object it reports,
	/// in parts of the picture's width and height.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class MDZoneDef
	{
		public MDZoneDef() : this(Guid.NewGuid())
		{
		}

		public MDZoneDef(Guid zoneId)
		{
			ZoneId = zoneId;
		}

		public Guid ZoneId { get; set; }

		public string Name { get; set; }

		public float MinObjWidth { get; set; }

		public float MinObjHeight { get; set; }

		/// <summary>The zone's cells over the picture (1: watched): the whole picture.</summary>
		public byte[,] Map => new byte[,] { { 1 } };
	}
}
