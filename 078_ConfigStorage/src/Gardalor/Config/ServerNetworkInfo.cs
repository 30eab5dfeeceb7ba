using System;

namespace Gardalor.Config
{
	/// <summary>
	/// Where a server is reached: its address, http port and https port.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerNetworkInfo
	{
		public string Ip { get; set; }

		public int Port { get; set; }

		public int SslPort { get; set; }
	}
}
