/*
 * Channel states whose EnumMember values give their serialized names, "working" and "signal_lost".
 */
using System.Runtime.Serialization;

namespace Gardalor.ClientServer.DortevikHttpApi
{
    public enum ChannelStatus
    {
        [EnumMember(Value = "working")]
        Working = 0,

        [EnumMember(Value = "signal_lost")]
        SignalLost = 1
    }
}
