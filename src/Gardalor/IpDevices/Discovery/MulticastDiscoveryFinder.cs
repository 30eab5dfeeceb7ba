using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Gardalor.IpDevices.Discovery
{
	/// <summary>Абстрактный класс многоадресного UDP-сканера для поиска устройств определённого типа.</summary>
	public abstract class MulticastDiscoveryFinder : UdpDeviceFinderBase
	{
		/// <summary>
		/// Local interface addresses; the packet is sent once through each of them.
		/// </summary>
		private readonly IEnumerable<IPAddress> multicastAddresses;
		/// <summary>
		/// Set after the first full pass so that group membership is joined only once per finder
		/// instance.
		/// </summary>
		private bool membershipAdded;
		/// <summary>
		/// Interfaces for which joining the group has already been attempted.
		/// </summary>
		private readonly HashSet<IPAddress> joinedAddresses = new HashSet<IPAddress>();

		/// <summary>UDP-порт, используемый устройствами данного типа.</summary>
		protected abstract int MulticastPort { get; }

		/// <summary>IP-адрес IPv4, используемый для поиска.</summary>
		protected abstract string MulticastGroupAddress { get; }

		/// <summary>Конструктор.</summary>
		protected MulticastDiscoveryFinder()
		{
			multicastAddresses = LocalIpAddresses.GetMulticastAddresses();
		}

		protected sealed override void SendPayload(byte[] packet)
		{
			// Parsed on every send, so MulticastGroupAddress must always return a valid IPv4
			// literal or this throws.
			var broadcastIP = IPAddress.Parse(MulticastGroupAddress);
			udpClient.MulticastLoopback = false;
			foreach (var address in multicastAddresses)
			{
				// Membership is joined per interface during the first pass only; later passes only
				// send.
				if (!membershipAdded && joinedAddresses.Add(address))
				{
					var multicastOption = new MulticastOption(broadcastIP, address);
					// Вызывать AddMembership() нужно всего один раз, потому что иначе у каждого адаптера будет
					// дополнительная подпись, из-за чего все пакеты будут дублироваться.
					udpClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, multicastOption);
				}
				udpClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, address.GetAddressBytes());
				var remoteEP = new IPEndPoint(broadcastIP, MulticastPort);
				// Синхронные вызовы постепенно уменьшают нагрузку на систему, так как у них есть таймаут.
				// Асинхронные же перегружают систему и приводят к пропуску ответов.
				udpClient.Send(packet, packet.Length, remoteEP);
			}
			// Set only after a full pass; if a join throws midway, the next pass joins only the
			// interfaces not yet attempted.
			membershipAdded = true;
		}
	}
}
