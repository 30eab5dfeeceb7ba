/*
 * Creates a network client, tries to connect it, and exposes its stream for raw writes and reads
 * by callers.
 */
using System.Net.Sockets;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;

class IdisClient : NetworkClientBase
{
	private IdisClient(ConnectionParameters conParams, ExternalNetworkPortDescriptor portDescriptor)
		: base(conParams, portDescriptor)
	{
	}

	public static bool TryGetConnectedClient(ConnectionParameters conParams, ExternalNetworkPortDescriptor connectionPortDescriptor, out IdisClient idisClient)
	{
		// The out value is set before connecting, so it holds the new client even when false is
		// returned.
		idisClient = new IdisClient(conParams, connectionPortDescriptor);
		if (!idisClient.Connect())
		{
			return false;
		}
		return true;
	}

	public void SendBytes(byte[] b)
	{
		networkStream.Write(b, 0, b.Length);
	}

	public NetworkStream GetStream()
	{
		return networkStream;
	}
}
