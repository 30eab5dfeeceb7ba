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

		/// <summary>Active, but no server answers at the storage's address (GetStorageStatusRequestProcessor).</summary>
		public static readonly StorageStatus ActiveInCorrectStorageUrl = new StorageStatus(true);

		public StorageStatus(bool isActive)
		{
			IsActive = isActive;
		}

		public bool IsActive { get; }
	}
}
