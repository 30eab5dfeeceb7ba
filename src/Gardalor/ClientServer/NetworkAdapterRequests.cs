using System;

namespace Gardalor.ClientServer
{
    /// <summary>A client's request for the network adapters of the server's computer (NetworkAdaptersRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class GetNetworkAdaptersRequest : ServerRequest
    {
        public GetNetworkAdaptersRequest(string serverUrl, AuthInfo authInfo)
            : base(serverUrl, authInfo)
        {
        }
    }

    /// <summary>
    /// A configuring client's request that an adapter of the server's computer take the settings given (its Conf*
    /// addresses, or DHCP); the server restarts after it (SetNetworkAdapterRequestProcessor).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class SetNetworkAdapterRequest : ServerRequest
    {
        public SetNetworkAdapterRequest(string serverUrl, AuthInfo authInfo, NetworkAdapterInfo adapterInfo)
            : base(serverUrl, authInfo)
        {
            AdapterInfo = adapterInfo;
        }

        public NetworkAdapterInfo AdapterInfo { get; set; }
    }
}
