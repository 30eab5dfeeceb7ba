using System;
using System.IO;
using System.Linq;
using Gardalor.ClientServer;
using Gardalor.Config;

namespace Gardalor.MonitoringServer
{
    /// <summary>
    /// The monitoring server's network server: on StartAndRun it answers on its port the raw and binary requests of
    /// the processors its services' registry holds (ClientServerMgr).
    /// </summary>
    internal class NetServer
    {
        private readonly int _port;
        private readonly string _name;
        private readonly Authenticator _authenticator;
        private ClientServerMgr _requestServer;
        private string _downloadPath;

        public NetServer(int port, string name, Authenticator authenticator)
        {
            _port = port;
            _name = name;
            _authenticator = authenticator;
        }

        /// <summary>What the server runs for (the monitoring agent's process).</summary>
        public AgentProcess Behaviour { get; set; }

        /// <summary>The services the processors are made with; they hold the processors' registry.</summary>
        public IServiceLocator Services { get; set; }

        /// <summary>The folder the server keeps what is downloaded from it in.</summary>
        public void Init(string downloadPath)
        {
            _downloadPath = downloadPath;
        }

        public void StartAndRun()
        {
            _requestServer = new ClientServerMgr(Services.Resolve<ProcessorRegistry>(), Services);
            _requestServer.Start("http://+:" + _port + "/");
            LoggerFactory.GetLogger().LogInfo(_name + ": порт " + _port + ", загрузки в " + _downloadPath);
        }

        /// <summary>Stops answering (the monitoring server's release).</summary>
        public void Stop()
        {
            if (_requestServer != null)
                _requestServer.Stop();
        }
    }

    /// <summary>The credentials a network server knows (the monitoring server's: none, its requests need none).</summary>
    internal class Authenticator
    {
        private readonly AuthInfo[] _users;

        public Authenticator(AuthInfo[] users)
        {
            _users = users;
        }
    }

    /// <summary>The monitoring agent's process as its network server runs it: it decodes through the decoding service it is given.</summary>
    internal class AgentProcess
    {
        private readonly IFrameDecodingService _frameDecodingService;

        public AgentProcess(IFrameDecodingService frameDecodingService)
        {
            _frameDecodingService = frameDecodingService;
        }
    }

    /// <summary>The monitoring server as an application: where it keeps its downloads and how a channel's server is found.</summary>
    internal static class MonitoringServerApp
    {
        public delegate SecServer GetServerForChannelResolver(Guid channelId);

        private static GetServerForChannelResolver _serverForChannelResolver;

        public static string GetCurrentDownloadPath()
        {
            return Path.Combine(Paths.GetExecutableDir(), "Downloads");
        }

        public static void SetServerForChannelResolver(GetServerForChannelResolver resolver)
        {
            _serverForChannelResolver = resolver;
        }
    }

    /// <summary>The configuration the monitoring server decodes the watched channels by: the first watched server's it holds.</summary>
    internal class WatchedConfigReader : ICommonConfigReader
    {
        public CommonConfig GetCommonConfig()
        {
            return AgentMain.CmnConfigs.Values.FirstOrDefault(config => config != null);
        }
    }
}
