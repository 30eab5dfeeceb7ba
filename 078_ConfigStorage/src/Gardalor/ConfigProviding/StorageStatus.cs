using System;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// Whether the configuration store is active (holds the system's configuration and serves it).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class StorageStatus
	{
		public static readonly StorageStatus Active = new StorageStatus(true);

		public static readonly StorageStatus NonActive = new StorageStatus(false);

		public StorageStatus(bool isActive)
		{
			IsActive = isActive;
		}

		public bool IsActive { get; }
	}
}
