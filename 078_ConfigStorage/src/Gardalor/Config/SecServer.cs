using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A server of the system, as the common configuration lists it.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SecServer
	{
		public SecServer()
		{
			Id = Guid.NewGuid();
			ServerNetworkInfo = new ServerNetworkInfo();
		}

		public Guid Id { get; set; }

		public string Name { get; set; }

		public ServerNetworkInfo ServerNetworkInfo { get; set; }

		public int Port => ServerNetworkInfo.Port;

		public bool IsReplicationServer { get; set; }

		public bool UseFastReservation { get; set; }

		public string GetServerUrl()
		{
			return $"http://{ServerNetworkInfo.Ip}:{ServerNetworkInfo.Port}";
		}
	}
}
