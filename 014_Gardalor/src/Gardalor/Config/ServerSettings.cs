using System;
using System.Collections.Generic;

namespace Gardalor.Config
{
	/// <summary>
	/// This server's own settings; archiveDrivesList names the drives its archive lives on.
	/// </summary>
	[Serializable]
	public class ServerSettings
	{
		public List<ArchiveDriveSettings> archiveDrivesList = new List<ArchiveDriveSettings>();
	}
}
