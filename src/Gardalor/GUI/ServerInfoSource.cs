using System;
using System.Text;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;

namespace Gardalor.GUI
{
    /// <summary>What the program that hosts the server draws and shoots (nothing in the source calls a member).</summary>
    public interface IOverlayRenderer
    {
    }

    public interface IScreenshotMaker
    {
    }

    /// <summary>Gives the server's info (ServerInfoEx: its state, port, problems).</summary>
    public interface IServerInfoGetter
    {
        ServerInfoEx GetServerInfo();
    }

    /// <summary>
    /// The info of the server this program hosts, asked of it as its clients ask (ServerInfoRequest on this computer,
    /// on the port of its settings; 8080 when they cannot be read).
    /// </summary>
    public class ServerInfoSource : IServerInfoGetter
    {
        private readonly ISingleServerConfigReader _configReader;
        private readonly IOverlayRenderer _overlayRenderer;
        private readonly IScreenshotMaker _screenshotMaker;
        private readonly IProcessServices _processServices;
        private readonly IServerReserving _serverReserving;

        public ServerInfoSource(ISingleServerConfigReader configReader, IOverlayRenderer overlayRenderer, IScreenshotMaker screenshotMaker,
            IProcessServices processServices, IServerReserving serverReserving)
        {
            _configReader = configReader;
            _overlayRenderer = overlayRenderer;
            _screenshotMaker = screenshotMaker;
            _processServices = processServices;
            _serverReserving = serverReserving;
        }

        public ServerInfoEx GetServerInfo()
        {
            int port;
            try
            {
                port = _configReader.GetServerPort();
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, "Server settings not read");
                port = 8080;
            }
            using (var executor = new RequestExecutor(new ServerInfoRequest(EndpointFormatter.CreateServerUri("127.0.0.1", port))))
                return (ServerInfoEx)executor.Execute();
        }
    }

    /// <summary>The device (server) whose info the GUI shows.</summary>
    public class DeviceInfoHolder : IServerInfoGetter
    {
        private readonly IServerInfoGetter _source;

        public DeviceInfoHolder(ServerInfoSource source)
        {
            _source = source;
        }

        public ServerInfoEx GetServerInfo()
        {
            return _source.GetServerInfo();
        }
    }

    /// <summary>The state the GUI's device controls show: the device's server info.</summary>
    public class DeviceRightControlState : IServerInfoGetter
    {
        private readonly DeviceInfoHolder _deviceInfoHolder;

        public DeviceRightControlState(DeviceInfoHolder deviceInfoHolder)
        {
            _deviceInfoHolder = deviceInfoHolder;
        }

        public ServerInfoEx GetServerInfo()
        {
            return _deviceInfoHolder.GetServerInfo();
        }
    }

    /// <summary>Whether the hosted server's state changed since it was last asked (true the first time).</summary>
    public static class ServerStatusTracker
    {
        private static ServerStates? _lastState;

        public static bool IsStatusChanged()
        {
            var state = ServerContext.GetState();
            lock (typeof(ServerStatusTracker))
            {
                if (_lastState == state)
                    return false;
                _lastState = state;
                return true;
            }
        }
    }

    public static class ServerInfoExtensions
    {
        /// <summary>No problem reported and no subsystem overloaded (ServerInfoChecker).</summary>
        public static bool IsServerStatusCorrect(this ServerInfo serverInfo)
        {
            return serverInfo != null && !ServerInfoChecker.HasError(serverInfo);
        }

        /// <summary>The server's name, version, state and port, a line each, as the licence dialog shows them.</summary>
        public static string GetServerInfoStringForLicenseDialog(this ServerInfoEx serverInfo)
        {
            var builder = new StringBuilder();
            builder.AppendLine(serverInfo.ServerName);
            builder.AppendLine(serverInfo.ServerVersion);
            builder.AppendLine(EnumDescriptionProvider.GetLocalizedDescription(serverInfo.ServerState));
            builder.Append(serverInfo.ServerPort);
            return builder.ToString();
        }
    }
}
