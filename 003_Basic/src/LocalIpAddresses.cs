/*
 * Collects local IPv4 addresses from every network interface, either as subnet broadcast addresses
 * or as one address per interface; each list sits in a Lazy, so the scan runs once and later calls
 * return the same List instance.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;

internal static class LocalIpAddresses
{
	static readonly Lazy<List<IPAddress>> _broadcastAddresses = new Lazy<List<IPAddress>>(LoadBroadcastAddresses);
	static readonly Lazy<List<IPAddress>> _multicastAddresses = new Lazy<List<IPAddress>>(LoadMulticastAddresses);


	/// <summary>
	/// Возвращает широковещательные IP-адреса
	/// </summary>
	/// <returns>Широковещательные адреса</returns>
	public static List<IPAddress> GetBroadcastAddresses()
	{
		return _broadcastAddresses.Value;
	}

	/// <summary>
	/// Возвращает мультикаст IP-адреса
	/// </summary>
	/// <returns>Мультикаст IP-адреса</returns>
	public static List<IPAddress> GetMulticastAddresses()
	{
		return _multicastAddresses.Value;
	}

	static List<IPAddress> LoadMulticastAddresses()
	{
		return GetLocalAddresses(Basic.Network.LocalIpv4Type.Multicast);
	}

	static List<IPAddress> LoadBroadcastAddresses()
	{
		return GetLocalAddresses(Basic.Network.LocalIpv4Type.Broadcast);
	}

	static List<IPAddress> GetLocalAddresses(Basic.Network.LocalIpv4Type type)
	{
		var addresses = new List<IPAddress>();

		// No interface is skipped by status or type.
		foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
		{
			foreach (var unicastAddress in networkInterface.GetIPProperties().UnicastAddresses)
			{
				if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
				{
					if (type == Basic.Network.LocalIpv4Type.Broadcast)
					{
						// One broadcast address per IPv4 unicast address, so an interface with
						// several addresses adds several, and duplicates are kept.
						var broadcastAddress = GetBroadcastAddress(unicastAddress.Address, unicastAddress.IPv4Mask);
						addresses.Add(broadcastAddress);
					}

					if (type == Basic.Network.LocalIpv4Type.Multicast)
					{
						addresses.Add(unicastAddress.Address);
						// Ends only the inner loop, keeping the first IPv4 address of each
						// interface.
						break;
					}
				}
			}
		}

		return addresses;
	}


	/// <summary>
	/// Заполняет единицами хостовую часть адреса address по маске mask
	/// </summary>
	/// <param name="address">Исходный IP адрес</param>
	/// <param name="mask">Маска подсети</param>
	/// <returns>Результирующий IP адрес</returns>
	static IPAddress GetBroadcastAddress(IPAddress address, IPAddress mask)
	{
		var addressBytes = address.GetAddressBytes();
		var maskBytes = mask.GetAddressBytes();

		var addressValue = BitConverter.ToUInt32(addressBytes, 0);
		var maskValue = BitConverter.ToUInt32(maskBytes, 0);

		return new IPAddress(addressValue | ~maskValue);
	}
}
