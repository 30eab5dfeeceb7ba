using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.CloudIntegration.PeerToPeer;
using Gardalor.Config;

/// <summary>One peer-to-peer link (<c>PeerToPeerConnection</c>): its end points, messages and close.</summary>
internal interface IPeerConnection
{
    event EventHandler<MessageReceivedEventArgs> MessageReceived;

    event EventHandler<MessageDeliveredEventArgs> MessageDelivered;

    event EventHandler<PeerDisconnectedEventArgs> PeerDisconnected;

    event EventHandler PeerConnected;

    IChannelPool ChannelPool { get; }

    IPEndPoint InternalEndPoint { get; }

    IPEndPoint ExternalEndPoint { get; }

    IPEndPoint RemoteEndPoint { get; }

    void Connect(IPEndPoint internalEndPoint, IPEndPoint externalEndPoint);

    void Close(PeerCloseStatusCode statusCode);

    void SendMessage(PeerMessageBase peerMessage);
}

/// <summary>The server side of peer links (<c>PeerServerService</c>): a peer for a client, and all of them closed.</summary>
internal interface IMobileRegistry : Gardalor.IService
{
    Task<IPeerConnection> ConnectPeerAsync(IPEndPoint clientInternalEndPoint, IPEndPoint clientExternalEndPoint, EncryptionInfo localEncryptionInfo, ServerConnectionDelayInfo delayInfo);

    void DisconnectAll(PeerCloseStatusCode closeStatusCode);
}

/// <summary>Makes a peer link to a client after punching the NAT (<c>PeerConnector</c>).</summary>
internal interface IGisRegistry : Gardalor.IService
{
    Task<IPeerConnection> ConnectPeerAsync(IPEndPoint internalEndPoint, IPEndPoint externalEndPoint, EncryptionInfo encryptionInfo, ServerConnectionDelayInfo delayInfo);
}

/// <summary>The server's peer-to-peer switch (<c>PeerToPeerManager</c>).</summary>
internal interface IArchiveRegistry : Gardalor.IService
{
    Task UpdatePeerToPeerSettingsAsync(CommonConfig config);

    Task StopPeerToPeerAsync();
}

/// <summary>Tells the cloud the system's servers (<c>SystemInformationUpdater</c>).</summary>
internal interface CloudSystemInformationUpdater : Gardalor.IService
{
    Task UpdateSystemInformationAsync(CommonConfig singleServerConfig, CloudSettings previousCloudSettings, CancellationToken token);
}

/// <summary>The peer-to-peer log.</summary>
internal static class Loggers
{
    public static readonly Gardalor.IMcLogger PeerToPeerLogger = LoggerFactory.GetLogger("PeerToPeer");
}

namespace Gardalor.CloudIntegration.PeerToPeer
{
    /// <summary>A message over a peer link, on one of its channels, for one request.</summary>
    [Serializable]
    [GardalorSerializable]
    public class PeerMessageBase
    {
        public int ChannelId { get; set; }

        public Guid RequestId { get; set; }
    }

    /// <summary>
    /// A client's request over a peer link (<c>PeerServerService</c> starts a network worker for it): its body follows
    /// on the same channel and request id as <see cref="PeerFrameMessage"/>s, the answer comes back the same way.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class InitializeRequestPeerMessage : PeerMessageBase
    {
        public PeerRequestData PeerRequestData { get; set; }
    }

    /// <summary>What a peer request asks for: the path and query it would have over HTTP, and where it comes from
    /// (the server sets it to the peer link's remote end point).</summary>
    [Serializable]
    [GardalorSerializable]
    public class PeerRequestData
    {
        public string Url { get; set; }

        [field: NonSerialized]
        public System.Net.IPEndPoint RemoteEndPoint { get; set; }
    }

    /// <summary>
    /// A stretch of a request's or an answer's bytes on a peer link's channel; the last one of a stream has
    /// <see cref="IsLast"/> set, and an answer's last one carries its status code (as HTTP's).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class PeerFrameMessage : PeerMessageBase
    {
        public byte[] Data { get; set; }

        public bool IsLast { get; set; }

        public int StatusCode { get; set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(PeerMessageBase message)
        {
            Message = message;
        }

        public PeerMessageBase Message { get; }
    }

    public class MessageDeliveredEventArgs : EventArgs
    {
        public MessageDeliveredEventArgs(PeerMessageBase message)
        {
            Message = message;
        }

        public PeerMessageBase Message { get; }
    }

    public class PeerDisconnectedEventArgs : EventArgs
    {
        public PeerDisconnectedEventArgs(PeerCloseStatusCode closeStatusCode)
        {
            CloseStatusCode = closeStatusCode;
        }

        public PeerCloseStatusCode CloseStatusCode { get; }
    }
}

namespace Gardalor.CloudIntegration.DataTransferObjects
{
    /// <summary>An end point as the cloud and the signal server send it.</summary>
    [Serializable]
    [GardalorSerializable]
    public class AddressInfo
    {
        public AddressInfo()
        {
        }

        public AddressInfo(IPEndPoint endPoint)
        {
            Address = endPoint.Address.ToString();
            Port = endPoint.Port;
        }

        public string Address { get; set; }

        public int Port { get; set; }

        public IPEndPoint GetEndPoint()
        {
            return new IPEndPoint(IPAddress.Parse(Address), Port);
        }
    }

    /// <summary>The key of a peer link's packet layer and the salt of its messages.</summary>
    [Serializable]
    [GardalorSerializable]
    public class EncryptionInfo
    {
        public byte[] Key { get; set; }

        public byte[] EncryptionSalt { get; set; }
    }

    /// <summary>Whether the server dials the client later than the client dials it, and by how much.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerConnectionDelayInfo
    {
        public bool IsNeedDelayServerConnection { get; set; }

        public int DelayServerConnectionMs { get; set; }
    }

    /// <summary>A server of a cloud system.</summary>
    [Serializable]
    [GardalorSerializable]
    public class SystemServerInformation
    {
        public string Name { get; set; }

        public Guid ServerGuid { get; set; }

        public bool IsMainServer { get; set; }
    }
}

namespace Gardalor.Util.NLogWrapper { }

/// <summary>The client's peer link to a server of the cloud account (<c>ServerPeerManager</c>).</summary>
internal interface IPeerManager : Gardalor.IService
{
    IPeerConnection GetOrCreatePeer(CloudAccountCredentials credentials, string serverUrl);
}

/// <summary>The cloud account's connection as the cloud last told it (the client's sign-in keeps it).</summary>
internal interface CloudUserConnectionInformationProvider : Gardalor.IService
{
    CloudUserConnectionInformation GetConnectionInformation();
}

/// <summary>A peer link failed.</summary>
[Serializable]
public class PeerToPeerException : Gardalor.GardalorException
{
    public PeerToPeerException(string message) : base(message)
    {
    }

    public PeerToPeerException(string message, Exception inner) : base(message, inner)
    {
    }
}

/// <summary>A peer link could not be made.</summary>
[Serializable]
public class PeerConnectionException : PeerToPeerException
{
    public PeerConnectionException(string message) : base(message)
    {
    }

    public PeerConnectionException(string message, Exception inner) : base(message, inner)
    {
    }
}

/// <summary>The NAT could not be punched (no public end point found).</summary>
[Serializable]
public class NatPunchFailedException : PeerToPeerException
{
    public NatPunchFailedException(string message) : base(message)
    {
    }
}

/// <summary>The other end did not answer in time.</summary>
[Serializable]
public class PeerTimeoutException : PeerToPeerException
{
    public PeerTimeoutException(string message) : base(message)
    {
    }
}
