using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A map (profile) of the system that channels are linked to. Two maps are the same map when their ids are
	/// equal, whichever copy of the configuration they come from.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SecMap
	{
		public SecMap()
		{
			Id = Guid.NewGuid();
		}

		public Guid Id { get; set; }

		public string Name { get; set; }

		/// <summary>The grid the map's channels stand in.</summary>
		public GridTypes GridType { get; set; }

		public override bool Equals(object obj)
		{
			return obj is SecMap other && other.Id == Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}
}
