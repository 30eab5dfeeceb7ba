using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// The info channel's licence answer: the server's licence check publishes here the time of the last
    /// successful synchronisation read from the key file (K2CLdt) and the key's protected block of that
    /// record (K2CScb), once the key has taken them.
    /// </summary>
    public static class InfoChannelRequestProcessor
    {
        public static DateTime K2CLdt { get; set; }

        public static byte[] K2CScb { get; set; }
    }
}
