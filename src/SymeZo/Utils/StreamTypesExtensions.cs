/*
 * Maps the Sub stream type to SubStreamB and every other stream type to SubStreamA.
 */
using Gardalor;
using Gardalor.IpDevices;

namespace SymeZo.Utils
{
    public static class StreamTypesExtensions
    {
        public static ChannelStreamTypes ToChannelStreamTypeVideo(this StreamTypes streamTypes)
        {
            return streamTypes == StreamTypes.Sub ? ChannelStreamTypes.SubStreamB : ChannelStreamTypes.SubStreamA;
        }
    }
}
