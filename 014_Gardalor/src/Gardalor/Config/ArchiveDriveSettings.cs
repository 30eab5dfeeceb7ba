using System;
using System.IO;

namespace Gardalor.Config
{
	/// <summary>
	/// One archive drive of the server: the archive lives in the folder Path on the drive DriveName.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ArchiveDriveSettings
	{
		public string DriveName { get; set; }

		public string Path { get; set; }

		public ArchiveDriveStatus DriveStatus { get; set; }

		public DriveType DriveType { get; set; }
	}
}
