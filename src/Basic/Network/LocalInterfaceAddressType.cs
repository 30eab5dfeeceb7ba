/*
 * Kinds of local interface address: broadcast, multicast or unicast, coded 0 to 2.
 */
using System.Net.NetworkInformation;

using System.Net.Sockets;

using Basic.Network;




using Basic.Utils;

namespace Basic.Network
{
  internal enum LocalInterfaceAddressType
  {
    Broadcast = 0,
    Multicast = 1,
    Unicast = 2,
  }
}
