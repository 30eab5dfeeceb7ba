using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A binary request to a server: the server's addresses, the requester's credentials and how many times the
    /// request has been passed on from server to server (Lifetime). It crosses the wire serialized whole
    /// (BinarySerializer) and is answered by the processor registered for its type.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public abstract class ServerRequest
    {
        private string _localUrl;
        private string _externalUrl;
        private string _proxyRedirectLocalUrl;
        private string _proxyRedirectExternalUrl;

        protected ServerRequest(string serverUrl, AuthInfo authInfo)
            : this(new ServerUrls(serverUrl), authInfo)
        {
        }

        protected ServerRequest(ServerUrls serverUrls, AuthInfo authInfo)
        {
            SetServerUrls(serverUrls);
            AuthInfo = authInfo;
            TimeoutMs = DefaultTimeoutMs;
        }

        protected ServerRequest(ServerUrls serverUrls, Guid channelId, AuthInfo authInfo)
            : this(serverUrls, authInfo)
        {
            ChannelId = channelId;
        }

        public const int DefaultTimeoutMs = 30000;

        public AuthInfo AuthInfo { get; set; }

        public int Lifetime { get; set; }

        public int TimeoutMs { get; set; }

        /// <summary>The channel the request is about (Guid.Empty when it is about none).</summary>
        public Guid ChannelId { get; set; }

        public ServerUrls ServerUrls
        {
            get { return new ServerUrls(_localUrl, _externalUrl); }
        }

        public string ServerUrl
        {
            get { return _localUrl ?? _externalUrl; }
        }

        /// <summary>The request's own id (an info channel's id, a subscription's id).</summary>
        public Guid Id { get; protected set; }

        public void SetId(Guid id)
        {
            Id = id;
        }

        /// <summary>
        /// True when the request is sent to a server (ProxyServerId, at ServerUrls) that is to pass it on to the
        /// server at ProxyRedirectUrls.
        /// </summary>
        public bool IsProxy { get; set; }

        public Guid ProxyServerId { get; set; }

        public ServerUrls ProxyRedirectUrls
        {
            get { return new ServerUrls(_proxyRedirectLocalUrl, _proxyRedirectExternalUrl); }
            set
            {
                _proxyRedirectLocalUrl = value == null ? null : value.LocalUrl;
                _proxyRedirectExternalUrl = value == null ? null : value.ExternalUrl;
            }
        }

        public string ProxyRedirectUrl
        {
            get { return _proxyRedirectLocalUrl ?? _proxyRedirectExternalUrl; }
        }

        public void SetServerUrls(ServerUrls serverUrls)
        {
            _localUrl = serverUrls == null ? null : serverUrls.LocalUrl;
            _externalUrl = serverUrls == null ? null : serverUrls.ExternalUrl;
        }

        public T CloneRequest<T>() where T : ServerRequest
        {
            return (T)BinarySerializer.DeepClone(this);
        }
    }

    /// <summary>A request that orders something done and is answered with no data.</summary>
    [Serializable]
    [GardalorSerializable]
    public abstract class CommandRequest : ServerRequest
    {
        protected CommandRequest(string serverUrl, AuthInfo authInfo)
            : base(serverUrl, authInfo)
        {
        }

        protected CommandRequest(ServerUrls serverUrls, AuthInfo authInfo)
            : base(serverUrls, authInfo)
        {
        }

        protected CommandRequest(ServerUrls serverUrls, Guid channelId, AuthInfo authInfo)
            : base(serverUrls, channelId, authInfo)
        {
        }
    }
}
