/*
 * Defines four password modes as a plain enum, numbered zero to three in the order declared.
 */
using ParsecPlugin.Onvif.DeviceManagementService;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace ParsecPlugin.Onvif.Clients
{
    public enum SecurityPasswordType
    {
        /// <summary>
        /// Digest comes first, so it is the value any unset field of this type holds.
        /// </summary>
        Digest,
        CredentialsOnly,
        Anonymous,
        Text
    }
}
