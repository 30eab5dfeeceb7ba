/*
 * Names three kinds of device item: reader, loop and relay.
 */
namespace OrionPlugin.Service
{
    internal enum DeviceItemType
    {
        Reader,
        Loop,
        Relay
    }
}
