using System;
using System.Collections.Generic;

namespace Gardalor.Upnp
{
    /// <summary>
    /// The answer of the UPnP device's Get1 call: the machine's network adapters, packed as binary-serialized bytes.
    /// </summary>
    [Serializable]
    public class NetworkAdaptersGetPacket
    {
        public NetworkAdaptersGetPacket(List<NetworkAdapterInfo> adapters)
        {
            Adapters = adapters;
        }

        public List<NetworkAdapterInfo> Adapters { get; private set; }

        /// <summary>The packed packet; null when it could not be packed.</summary>
        public byte[] Serialize()
        {
            try
            {
                return BinarySerializer.Serialize(this);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, "");
                return null;
            }
        }
    }

    /// <summary>
    /// The request of the UPnP device's Set1 call: the new settings of one adapter with the credentials of the user
    /// asking (uname, upwd), as binary-serialized bytes.
    /// </summary>
    [Serializable]
    public class NetworkAdaptersSetPacket
    {
        public NetworkAdapterInfo AdapterInfo;

        public string uname;

        public string upwd;

        /// <summary>The packet the bytes hold; null when they hold none.</summary>
        public static NetworkAdaptersSetPacket Deserialize(byte[] bytes)
        {
            if (bytes == null)
                return null;
            try
            {
                return BinarySerializer.Deserialize<NetworkAdaptersSetPacket>(bytes);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, "");
                return null;
            }
        }
    }
}
