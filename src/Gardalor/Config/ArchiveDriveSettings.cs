using System;
using System.IO;

namespace Gardalor.Config
{
	/// <summary>
	/// One archive drive of the server: the archive lives in the folder Path on the drive DriveName; DriveId is the
	/// id of its logic drive (the ArchiveLogicDrive.xml found there), empty until the drive is first loaded; sizes in
	/// megabytes.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ArchiveDriveSettings
	{
		public string DriveName { get; set; }

		public string Path { get; set; }

		public ArchiveDriveStatus DriveStatus { get; set; }

		public DriveType DriveType { get; set; }

		public Guid DriveId { get; set; }

		public int MaxArchiveSize { get; set; }

		public int MinFreeSpace { get; set; }

		public bool EnableDatabaseOnDrive { get; set; }

		/// <summary>True when the archive writes the channels' frames on this drive.</summary>
		public bool EnableArchiveOnDrive { get; set; }

		public bool DuplicateDrive { get; set; }

		/// <summary>The drive is the emergency one (033's archive player sets it false for the folders it opens).</summary>
		public bool EmergencyDrive { get; set; }
	}
}
