using System;

namespace Gardalor.PlatformDependent.Network.Exceptions
{
    /// <summary>A failure of the network adapter service.</summary>
    public class NetworkAdaptersServiceException : Exception
    {
        public NetworkAdaptersServiceException()
        {
        }

        public NetworkAdaptersServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>No IP-enabled adapter has the service name or MAC address asked for.</summary>
    public class NetworkAdapterNotFoundException : NetworkAdaptersServiceException
    {
    }

    /// <summary>The new settings could not be given to the adapter.</summary>
    public class SetNetworkAdapterParametersException : NetworkAdaptersServiceException
    {
        public SetNetworkAdapterParametersException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
