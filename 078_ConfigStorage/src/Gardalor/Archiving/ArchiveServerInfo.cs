using System;

namespace Gardalor.Archiving
{
	/// <summary>
	/// What a server tells of its archive. The configuration store keeps it per server as it comes
	/// (ArchiveServerRegistry) and reads none of it.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ArchiveServerInfo
	{
	}
}
