/*
 * Connects the bridge to the video server using the connection data in
 * GateVideoBridgeSettings.Instance. GetServerState queries the server's state directly.
 * GetConfigFromServer loads the client configuration into ClientConfigHolder and turns known
 * failures into logged, localized messages. CreateRealTimeCameraChannel builds live channels from
 * that loaded configuration, so it returns null while no configuration is present.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gate.VideoBridge.Gui;
using Gate.VideoBridge.IpDevices;
using Localization.Strings;
using CommonStrings = Localization.Strings.Common;

namespace Gate.VideoBridge.Common
{
	internal class ServerBridge
    {
		public static ServerBridge Instance;
		public static ServerStates GetServerState()
		{		    
            // The URL is built fresh on every call, so changed IP or port settings take effect on
            // the next query.
            string serverUrl = ServerUrlHelper.GetServerFullUrl(GateVideoBridgeSettings.Instance.ServerIp,
                GateVideoBridgeSettings.Instance.ServerPort);
            ServerUrls serverUrls = new ServerUrls(serverUrl);
			ServerInfoRequest infoRequest = new ServerInfoRequest(serverUrls);
			// Exceptions from the request are not caught here and reach the caller.
			ServerInfo serverInfo = (ServerInfo)ServerExecutor.Execute(infoRequest);
			return serverInfo.ServerState;
		}

        public RealTimeCameraChannel CreateRealTimeCameraChannel(Guid channelId)
		{
			if (ClientConfigHolder.ClientCmnConfig == null)
			{
				return null;
			}

			SecChannel secChannel = ClientConfigHolder.ClientCmnConfig.ChannelsConfig.GetChannel(channelId);
			if (secChannel == null)
			{
				return null;
			}

			RealTimeCameraChannel channel = new RealTimeCameraChannel(true, true);
			// Proxied channels use ProxyCameraService, which gets the Kostyl resolver and
			// multi-server reader, the connection and sub-stream parameters and the current auth
			// info. Other channels get a camera service from CameraServiceProvider.
			if (secChannel.IsProxyEnabled)
			{
                channel.CameraService = new ProxyCameraService(Kostyl.ChannelsConfigReader.ServerForChannelResolver, 
                    Kostyl.MultiServerConfigReader, secChannel.ExtractConnectionParameters(), secChannel.ExtractSubStreamParameters(), AuthInfo.GetCurrent());
			}
			else
			{
				channel.CameraService = CameraServiceProvider.GetInstance().ConstructCameraService(secChannel);
			}

		    channel.ChannelId = channelId;
			channel.Name = secChannel.Name;
			// Motion-detection and direct-audio streams do not start automatically. The checks
			// below also disable sound, direct audio and motion detection when the channel has
			// them switched off.
			channel.DisableAutoStart(ChannelStreamTypes.MdStream);
			channel.DisableAutoStart(ChannelStreamTypes.AudioDirect);

            if (!secChannel.IsSoundOn)
			{
				channel.DisableStreamType(ChannelStreamTypes.Sound);
			}

            if (!secChannel.IsTransmitSoundOn)
            {
                channel.DisableStreamType(ChannelStreamTypes.AudioDirect);
            }

            if (!secChannel.IsCamMDEnabled)
            {
                channel.DisableStreamType(ChannelStreamTypes.MdStream);
            }

			return channel;
		}

		public bool GetConfigFromServer()
		{
			try
			{
                // Sends the stored password hash, not the plain password, so this still works
                // after a settings load where only the hash survives.
                Credentials credentials = new Credentials(GateVideoBridgeSettings.Instance.ServerIp,
                    GateVideoBridgeSettings.Instance.ServerPort,
                    GateVideoBridgeSettings.Instance.UserName,
                    GateVideoBridgeSettings.Instance.UserPasswordHash, 
                    UserType.Native);

				ClientConfigHolder.LoadConfig(credentials);
				return true;
			}
			catch (ConfigProviderProductTypeException ex)
			{
                // A product-type mismatch is logged with the full exception and reported as a
                // failure.
                Log.Error(ex, "Error occured on receive config from server");
				return false;
			}
			catch (ConfigProviderException ex)
            {
                // Each known inner exception maps to its localized message. A config error logs
                // the inner message itself, and anything unrecognized is reported as server
                // unavailable. Exceptions of other outer types are not caught and reach the
                // caller.
                if (ex.InnerException is ServerLicenseException)
                {
                    Log.Error(CommonStrings.MsgIncorrectLicense);
                }
                else if (ex.InnerException is ServerNotConfiguredException)
                {
                    Log.Error(CommonStrings.MsgNotConfigured);
                }
                else if (ex.InnerException is ServerIncorrectConfigException)
                {
                    Log.Error(CommonStrings.MsgIncorrectConfig);
                }
                else if (ex.InnerException is ServerNotAuthentificatedException)
                {
                    Log.Error(CommonStrings.MsgWrongAuthentificate);
                }
                else if (ex.InnerException is ServerAccessDeniedException)
                {
                    Log.Error(CommonStrings.MsgNotAuthorizated);
                }
                else if (ex.InnerException is ServerConnectionException)
                {
                    Log.Error(CommonStrings.MsgServerUnavailable);
                }
                else if (ex.InnerException is CommonConfigException)
                {
                    Log.Error(ex.InnerException.Message);
                }
                else if (ex.InnerException is ServerArchiveFilesCorrupted)
                {
                    Log.Error(CommonStrings.MsgArchiveFilesCorrupted);
                }
                else
                {
                    Log.Error(CommonStrings.MsgServerUnavailable);
                }

			    return false;
			}
            
        }
    }
}
