using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Gardalor.IpDevices.Discovery
{
	/// <summary>Абстрактный класс широковещательного UDP-сканера для поиска устройств определённого типа.</summary>
	public abstract class BroadcastDiscoveryFinder : UdpDeviceFinderBase
	{
		/// <summary>
		/// Computed once in the constructor; interfaces that appear later are not searched until a
		/// new finder is created.
		/// </summary>
		private readonly IEnumerable<IPAddress> broadcastAddresses;

		/// <summary>UDP-порт, используемый устройствами данного типа.</summary>
		protected abstract int BroadcastPort { get; }

		/// <summary>Конструктор.</summary>
		protected BroadcastDiscoveryFinder()
		{
			broadcastAddresses = LocalIpAddresses.GetBroadcastAddresses();
		}

		protected sealed override void SendPayload(byte[] packet)
		{
			foreach (var address in broadcastAddresses)
			{
				// One datagram per broadcast address, so replies from a device may arrive once per
				// matching interface.
				var remoteEP = new IPEndPoint(address, BroadcastPort);
				// Синхронные вызовы постепенно уменьшают нагрузку на систему, так как у них есть таймаут.
				// Асинхронные же перегружают систему и приводят к пропуску ответов.
				udpClient.Send(packet, packet.Length, remoteEP);
			}
		}
	}
}
