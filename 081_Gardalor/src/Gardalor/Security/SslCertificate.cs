using System;
using System.Security.Cryptography.X509Certificates;

namespace Gardalor.Security
{
    /// <summary>Where the server's HTTPS certificate comes from: made by the server itself, or installed from a file.</summary>
    public enum CertificateType
    {
        SelfSigned,
        Installed
    }

    /// <summary>What a certificate is known by.</summary>
    [Serializable]
    [GardalorSerializable]
    public class SslCertificateInfo
    {
        public SslCertificateInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// The server's HTTPS certificate in its settings: its type, what it is known by, what the server's own
    /// certificate is known by (DefaultInfo), and the certificate file's bytes a client sent to install (Data).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class SslCertificate
    {
        public SslCertificate(CertificateType type, SslCertificateInfo info, SslCertificateInfo defaultInfo, byte[] data)
        {
            Type = type;
            Info = info;
            DefaultInfo = defaultInfo;
            Data = data;
        }

        public CertificateType Type { get; private set; }

        public SslCertificateInfo Info { get; private set; }

        public SslCertificateInfo DefaultInfo { get; private set; }

        public byte[] Data { get; private set; }

        /// <summary>The server's own certificate, known by the computer's name.</summary>
        public static SslCertificate CreateSelfSigned()
        {
            var info = new SslCertificateInfo(Environment.MachineName);
            return new SslCertificate(CertificateType.SelfSigned, info, info, null);
        }
    }
}

namespace Gardalor.ClientServer
{
    using Gardalor.Security;

    /// <summary>
    /// Installs the certificate file a client sent for the server's HTTPS (ApplyServerSettingsRequestProcessor): the
    /// file is read as a certificate (a wrong file is refused) and kept with the server's settings under its subject.
    /// </summary>
    public class ServerSideSslCertificateController
    {
        public SslCertificate Update(SslCertificate sslCertificate)
        {
            using (var certificate = new X509Certificate2(sslCertificate.Data))
                return new SslCertificate(CertificateType.Installed, new SslCertificateInfo(certificate.Subject), sslCertificate.DefaultInfo, sslCertificate.Data);
        }
    }

    /// <summary>Hands the server's events to the running server's event distribution (ServerContext.DistributeCoreEvent).</summary>
    public class CoreEventsDistributor
    {
        public void DistributeCoreEvent(Gardalor.RealTimeFrameProviding.CoreEvent coreEvent)
        {
            ServerContext.DistributeCoreEvent(coreEvent);
        }
    }

    /// <summary>The schema version of the objects the clients send (the product's settings schema, ProductVersionInfo.SchemaVersion).</summary>
    public static class SchemaVersionProvider
    {
        public static int GetObjectVersion(Type type)
        {
            return new ProductVersionInfo().SchemaVersion;
        }
    }

    /// <summary>A configuring client's new settings for the server (ApplyServerSettingsRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class ApplyServerSettingsRequest : ServerRequest
    {
        public ApplyServerSettingsRequest(string serverUrl, AuthInfo authInfo, Gardalor.Config.ServerSettings serverSettings, int serverSettingsSchemaVersion)
            : base(serverUrl, authInfo)
        {
            ServerSettings = serverSettings;
            ServerSettingsSchemaVersion = serverSettingsSchemaVersion;
        }

        public Gardalor.Config.ServerSettings ServerSettings { get; set; }

        /// <summary>The settings schema the client's settings were made with.</summary>
        public int ServerSettingsSchemaVersion { get; set; }

        /// <summary>The configuring user's login.</summary>
        public string Login
        {
            get { return AuthInfo == null ? null : AuthInfo.UserName; }
        }
    }

    /// <summary>New settings refused because they remove a network drive an archive is on.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerRequestNetworkDiskUsedException : ServerRequestErrorException
    {
        public ServerRequestNetworkDiskUsedException(string message)
            : base(message)
        {
        }

        protected ServerRequestNetworkDiskUsedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}

namespace Gardalor.Config
{
    /// <summary>What a user is to the system.</summary>
    public enum UserRole
    {
        User
    }
}

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>The server applies new settings a client sent.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerConfigApplyEvent : RawEvent
    {
        public ServerConfigApplyEvent(string clientName)
        {
            ClientName = clientName;
        }

        public string ClientName { get; private set; }
    }

    /// <summary>The server's HTTPS certificate changed.</summary>
    [Serializable]
    [GardalorSerializable]
    public class SslCertificateChangedEvent : RawEvent
    {
        public SslCertificateChangedEvent(string machineName, string certificateName)
        {
            MachineName = machineName;
            CertificateName = certificateName;
        }

        public string MachineName { get; private set; }

        public string CertificateName { get; private set; }
    }

    /// <summary>A user who raised an event from a client.</summary>
    [Serializable]
    [GardalorSerializable]
    public sealed class UserInitiator : EventInitiator
    {
        public UserInitiator(Guid id, string clientName, string ip, Gardalor.Config.UserRole role)
        {
            Id = id;
            ClientName = clientName;
            Ip = ip;
            Role = role;
        }

        public Guid Id { get; private set; }

        public string ClientName { get; private set; }

        public string Ip { get; private set; }

        public Gardalor.Config.UserRole Role { get; private set; }
    }
}
