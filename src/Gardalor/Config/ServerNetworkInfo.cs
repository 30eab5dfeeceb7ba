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

		public string ExternalIp { get; set; }

		public int ExternalPort { get; set; }

		public int ExternalSslPort { get; set; }

		public override bool Equals(object obj)
		{
			return obj is ServerNetworkInfo other && other.Ip == Ip && other.Port == Port && other.SslPort == SslPort
				&& other.ExternalIp == ExternalIp && other.ExternalPort == ExternalPort && other.ExternalSslPort == ExternalSslPort;
		}

		public override int GetHashCode()
		{
			return (Ip?.GetHashCode() ?? 0) ^ Port ^ (SslPort << 16);
		}
	}
}
