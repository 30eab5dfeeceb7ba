/*
 * Kinds of channel a server hosts, with Default as the zero value.
 */
namespace GardalorServer
{
    enum ChannelInServerType
    {
        Default,
        Reserved,
        Replication,
    }
}
