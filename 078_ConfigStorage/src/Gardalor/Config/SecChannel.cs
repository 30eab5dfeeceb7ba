using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A channel (a camera's video) of the system.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SecChannel
	{
		public SecChannel()
		{
			Id = Guid.NewGuid();
		}

		public Guid Id { get; set; }

		public string Name { get; set; }
	}
}
