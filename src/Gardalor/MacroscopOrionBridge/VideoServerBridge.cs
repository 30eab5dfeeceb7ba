using System;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// The bridge's side of the video server named in the bridge's Settings (server, port, user, password hash): loads
    /// the configuration the server gives that user, makes the live channels of its cameras (their events come from the
    /// info channel to the channel's server) and sends the server the alarm system's commands (show a camera in the
    /// alarm monitor, switch its recording, move it to a preset).
    /// </summary>
    public class VideoServerBridge
    {
        public static VideoServerBridge Instance;

        private static AuthInfo GetAuthInfo()
        {
            return AuthInfo.CreateFromStrings(Settings.Instance.UserName, Settings.Instance.UserPasswordHash);
        }

        public bool GetConfigFromServer()
        {
            int serverPort;
            if (!Int32.TryParse(Settings.Instance.ServerPort, out serverPort))
            {
                serverPort = 8080;
            }
            try
            {
                var args = new ClientInitArgs(Settings.Instance.ServerIP, serverPort, NetworkProtocolProvider.GetNetworkProtocol(), GetAuthInfo(), Guid.NewGuid());
                NetworkProtocolProvider.SetClientInitArgs(args);
                InfoChannel.Initialize(args);
                return ClientContextWithSc.ClientCmnConfig != null;
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Program.HandleException(ex, "Ошибка получения конфигурации с сервера " + Settings.Instance.ServerUrl);
                return false;
            }
        }

        /// <summary>A live channel of the configuration's camera, receiving its events; null for a camera not in the configuration.</summary>
        public RealTimeCameraChannel CreateRealTimeCameraChannel(Guid channelId, bool startCagingIt)
        {
            CommonConfig config = ClientContextWithSc.ClientCmnConfig;
            SecChannel secChannel = config == null ? null : config.ChannelsConfig.GetChannel(channelId);
            if (secChannel == null)
            {
                return null;
            }

            var channel = new RealTimeCameraChannel(startCagingIt)
            {
                ChannelId = channelId,
                Name = secChannel.Name,
                ChDef = secChannel,
                EventReceiver = new InfoChannelReceiver(channelId)
            };
            if (secChannel.IsProxyEnabled)
            {
                channel.CameraService = new ProxyCameraServiceProvider(Kostyl.ChannelsConfigReader.ServerForChannelResolver,
                    Kostyl.MultiServerConfigReader, secChannel.ExtractConnectionParameters(), secChannel.ExtractSubStreamParameters(), GetAuthInfo());
            }
            else
            {
                channel.CameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(secChannel);
            }
            channel.StartEventsProcessing();
            channel.EventReceiver.StartReceiving();
            return channel;
        }

        public void ShowInAlarmMonitorRequest(Guid channelId)
        {
            try
            {
                ServerExecutor.Execute(new ShowInAlarmMonitorRequest(Settings.Instance.ServerUrl, GetAuthInfo(), channelId, string.Empty));
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Program.HandleException(ex);
            }
        }

        /// <summary>Sends the channel's server the switch of its recording; false when it could not be sent.</summary>
        public bool SwitchManualRecCommand(Guid channelId, bool recStart)
        {
            return SendCommand(new SwitchManualRecCommand(channelId));
        }

        public void SetPresetCommand(Guid channelId, int presetNum)
        {
            var command = new GoToPresetPtzCommand(presetNum);
            command.ChannelIds.Add(channelId);
            SendCommand(command);
        }

        private bool SendCommand(ChannelCommand command)
        {
            try
            {
                new ServerRoutingCommandProcessor(GetAuthInfo(), Kostyl.ChannelsConfigReader.ServerForChannelResolver).ExecCommand(command, false);
                return true;
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Program.HandleException(ex);
                return false;
            }
        }
    }
}
