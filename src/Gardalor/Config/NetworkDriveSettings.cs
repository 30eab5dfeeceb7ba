using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A network folder the server shares at start: SharedPath attached as DriveLetter with the account given.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class NetworkDriveSettings
	{
		public string DriveLetter { get; set; }

		public string SharedPath { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }
	}
}
