using System;
using System.Collections.Generic;

namespace Gardalor.Config
{
	/// <summary>
	/// Switches between the maps it holds. Two switchers are the same when their ids are equal.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SecMapsSwitcher
	{
		public SecMapsSwitcher()
		{
			Id = Guid.NewGuid();
			Maps = new List<SecMap>();
		}

		public Guid Id { get; set; }

		public List<SecMap> Maps { get; set; }

		public override bool Equals(object obj)
		{
			return obj is SecMapsSwitcher other && other.Id == Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}
}
