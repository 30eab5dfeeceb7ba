/*
 * Distinguishes broadcast from multicast local IPv4 addressing with int values 0 and 1.
 */
namespace Basic.Network
{
    internal enum LocalIpv4Type : int
    {
        Broadcast = 0,
        Multicast = 1,
    }
}
