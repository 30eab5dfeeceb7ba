using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.CloudIntegration.DataTransferObjects;

namespace Gardalor.CloudIntegration
{
    /// <summary>
    /// The cloud account a request is sent for (its e-mail and password make the Authorization header); the empty one
    /// sends a request anonymously.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class CloudAccountCredentials
    {
        public static readonly CloudAccountCredentials EmptyCredentials = new CloudAccountCredentials(string.Empty, string.Empty);

        public CloudAccountCredentials(string userEmail, string password)
        {
            UserEmail = userEmail;
            Password = password;
        }

        public string UserEmail { get; private set; }

        public string Password { get; private set; }
    }

    /// <summary>The HTTP status of a cloud request.</summary>
    public class CloudResponseBase
    {
        public CloudResponseBase(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }

    /// <summary>The HTTP status, the answer read from its JSON (default when the status is not OK) and its raw text.</summary>
    public class CloudResponse<T> : CloudResponseBase
    {
        public CloudResponse(HttpStatusCode statusCode, T data, string rawData) : base(statusCode)
        {
            Data = data;
            RawData = rawData;
        }

        public T Data { get; private set; }

        public string RawData { get; private set; }
    }

    /// <summary>The addresses of the cloud: its host (STUN information) and the base of its REST API.</summary>
    public interface ICloudUrlProvider : IService
    {
        string GetHostAddress();

        string GetBaseUrl();
    }

    /// <summary>The cloud's REST API of a system and its servers (<c>CloudSystemService</c>).</summary>
    internal interface CloudApiClient : IService
    {
        Task<CloudResponse<SystemInformation>> GetSystemInformationAsync(CloudAccountCredentials credentials, CancellationToken cancellationToken);

        Task<CloudResponse<SystemInformation>> GetSystemInformationAsync(CloudAccountCredentials credentials);

        Task<CloudResponseBase> SystemByIdAsync(CloudAccountCredentials credentials, int systemId, CancellationToken cancellationToken);

        Task<CloudResponseBase> SaveSystemServersAsync(CloudAccountCredentials credentials, SystemInformation systemInformation);

        Task<CloudResponse<SignalServerInformation>> GetSignalServerAsync(CloudAccountCredentials credentials, int systemId, Guid serverId);

        Task<CloudResponse<SignalServerInformation>> GetSignalServerInformation(CloudAccountCredentials credentials, Guid serverGuid);

        Task<CloudResponse<CloudUserConnectionInformation>> GetConnectionInformationAsync(CloudAccountCredentials credentials);
    }

    /// <summary>The connection details of a peer server, asked of its signal server (<c>PeerConnectionService</c>).</summary>
    internal interface IPeerConnectionService : IService
    {
        Task<PeerServerConnectionInfoForClient> GetPeerServerConnectionInfoAsync(CloudAccountCredentials credentials, Guid peerUniqueId, PeerClientConnectionInfo clientInformation);
    }

    /// <summary>A peer's signal server could not tell its connection details.</summary>
    [Serializable]
    public class SignalServerClientException : Exception
    {
        public SignalServerClientException(string message) : base(message)
        {
        }
    }
}

namespace Gardalor.CloudIntegration.CloudBroker
{
    /// <summary>Told when the cloud account's credentials have changed (<c>ConfigChangeNotifier</c>).</summary>
    public interface CloudCredentialsChangedProcessor : IService
    {
        void NotifyConfigChanged();
    }
}

namespace Gardalor.CloudIntegration.PeerToPeer
{
    /// <summary>Why a peer-to-peer connection was closed.</summary>
    public enum PeerCloseStatusCode
    {
        None,
        PeerCall,
        Disconnected,

        // ServerPeerManager: the server knows no peer of the client's id (the account's credentials changed).
        UnknownPeerId
    }
}

namespace Gardalor.CloudIntegration.DataTransferObjects
{
    /// <summary>The cloud's STUN server.</summary>
    public class StunServerInformation
    {
        public string Host { get; set; }

        public int Port { get; set; }
    }

    /// <summary>The signal server of a peer server.</summary>
    public class SignalServerInformation
    {
        public string ServerUrl { get; set; }
    }

    /// <summary>A system of the cloud account as the cloud stores it (the REST API's /system).</summary>
    public class SystemInformation
    {
        public int SystemId { get; set; }

        public System.Collections.Generic.List<SystemServerInformation> ServersInformation { get; set; }
    }

    /// <summary>The cloud account's connection (the REST API's /connection).</summary>
    public class CloudUserConnectionInformation
    {
        public string ServerUrl { get; set; }

        /// <summary>The account's own system's main server (none: the account has no system of its own).</summary>
        public SystemServerConnectionInformation MainServerConnectionInformation { get; set; }
    }

    /// <summary>A server of the account's system as the cloud tells a client to reach it.</summary>
    public class SystemServerConnectionInformation
    {
        public SystemServerInformation SystemServerInformation { get; set; }
    }

    /// <summary>A client's end points, sent to a peer server's signal server.</summary>
    public class PeerClientConnectionInfo
    {
        public AddressInfo ClientExternalAddress { get; set; }

        public AddressInfo ClientInternalAddress { get; set; }

        public ServerConnectionDelayInfo ServerConnectionDelayInfo { get; set; }
    }

    /// <summary>The end points of a peer server, as the signal server answers a client.</summary>
    public class PeerServerConnectionInfoForClient
    {
        public EncryptionInfo EncryptionInfo { get; set; }

        public PeerServerConnectionInfo ServerConnectionInfo { get; set; }
    }

    /// <summary>The external and internal end points of a newly created peer.</summary>
    public class PeerServerConnectionInfo
    {
        public AddressInfo ServerExternalAddress { get; set; }

        public AddressInfo ServerInternalAddress { get; set; }
    }
}

namespace CloudIntegration.PeerToPeer.SignalServerIntegration.Dto
{
    /// <summary>A client's end points as the signal server hands them to the peer server.</summary>
    public class PeerClientConnectionInfoForServer
    {
        public Gardalor.CloudIntegration.DataTransferObjects.PeerClientConnectionInfo ClientConnectionInfo { get; set; }

        public Gardalor.CloudIntegration.DataTransferObjects.EncryptionInfo EncryptionInfo { get; set; }
    }
}

/// <summary>The cloud's STUN server information (<c>StunServerClient</c>).</summary>
public interface IScenarioRegistry : Gardalor.IService
{
    Task<Gardalor.CloudIntegration.CloudResponse<StunServerInformation>> GetStunServerInformationAsync();
}

/// <summary>The numbers of a peer connection's channels: a free one is taken and given back.</summary>
internal interface IChannelPool
{
    int Acquire();

    void Dispose(int number);
}

/// <summary>Every channel number of a peer connection is taken.</summary>
[Serializable]
public class ChannelPoolExhaustedException : Exception
{
    public ChannelPoolExhaustedException(string message) : base(message)
    {
    }
}
