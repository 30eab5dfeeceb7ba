/*
 * Builds the command objects sent to the video analytics server: keep-alive, event subscription,
 * plugin execution, authorization and camera creation. Each factory stamps a fresh Guid.NewGuid
 * RequestId and sets the CommandType that matches its concrete command class, so each call yields
 * a distinct request id. The camera command is built from a SecChannel. It takes rotation and
 * stream parameters from the stream settings chosen by the channel's analysed stream type. Motion
 * detection and perspective settings are added only when the channel enables them.
 */
using Gardalor;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using System;
using Gardalor.Analysis;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.VideoAnalyticsServer;
using MotionDetectionSettings = Gardalor.Network.WebSockets.Dto.MotionDetectionSettings;

internal static class ClientCommandFactory
{
    public static BaseClientCommand CreateKeepAliveCommand()
    {
        return new KeepAliveCommand
        {
            RequestId = Guid.NewGuid(),
            CommandType = CommandType.KeepAlive
        };
    }

    /// <summary>
    /// Events are requested in raw format for the one camera given. The returned command is built
    /// once by SubscribeToServerEventsAsync and resent unchanged on every retry, so all attempts
    /// carry the same RequestId.
    /// </summary>
    public static BaseClientCommand CreateSubscribeEventsCommand(Guid cameraId)
    {
        var subscribeOnEventParams = new SubscribeEventsParams
        {
            CameraId = cameraId,
            EventFormat = EventFormat.Raw
        };

        return new SubscribeEventsCommand
        {
            RequestId = Guid.NewGuid(),
            CommandType = CommandType.SubscribeEvents,
            SubscribeEventsParams = subscribeOnEventParams
        };
    }

    public static BaseClientCommand ConstructExecutePluginCommand(PluginCommand pluginCommand)
    {
        return new ExecutePluginCommandCommand
        {
            RequestId = Guid.NewGuid(),
            CommandType = CommandType.ExecutePluginCommand,
            PluginCommand = pluginCommand
        };
    }

    /// <summary>
    /// Credentials are packed by AuthInfo.CreateFromStrings, and ClientId is left as Guid.Empty.
    /// </summary>
    public static BaseClientCommand CreateAuthorizeCommand(string login, string password)
    {
        var authInfo = AuthInfo.CreateFromStrings(login, password);
        var authorizeCommandParameters = new AuthorizeParameters
        {
            AuthInfo = authInfo,
            ClientId = Guid.Empty
        };
        var authorizeCommand = new AuthorizeCommand
        {
            RequestId = Guid.NewGuid(),
            CommandType = CommandType.Auth,
            AuthorizeCommandParameters = authorizeCommandParameters
        };
        return authorizeCommand;
    }

    public static BaseClientCommand ConstructCreateCameraCommand(SecChannel secChannel)
    {
        var analyticsType = secChannel.AnalyseStreamType;
        // The indexer expects StreamsSettings to hold an entry for AnalyseStreamType. Only that
        // one stream's rotation mode and parameters go into the command; the settings of other
        // streams are not sent.
        var streamSettings = secChannel.StreamsSettings[analyticsType];
        var rotationMode = streamSettings.RotationMode;
        var subStreamParameters = streamSettings.Parameters;

        var createCameraCommand = new CreateVideoAnalyticsServerCameraCommand
        {
            RequestId = Guid.NewGuid(),
            CommandType = CommandType.CreateVideoAnalyticsServerCamera,
            CameraInfo = new AnalyticsCameraInfo
            {
                CameraId =  secChannel.Id,
                AnalyzeTemp = secChannel.AnalyzeTemp,
                AnalystsSettings = secChannel.AnalystsSettings,
                StreamRotationMode = rotationMode,
                StreamSettings = subStreamParameters,
                AttachedAnalystsForEditing = secChannel.AnalyticModules
            }
        };

        // With the motion detector on, a fixed Guid is appended to the attached list and the
        // motion settings are copied from the channel. With it off, MotionDetectionSettings stays
        // unset and the list is left as the channel supplied it.
        if (secChannel.IsMotionDetectorEnabled)
        {
            createCameraCommand.CameraInfo.AttachedAnalystsForEditing.Add(Guid.Parse("62389AA2-1481-4278-BB15-AC4996BF4418"));
            createCameraCommand.CameraInfo.MotionDetectionSettings = new MotionDetectionSettings
            {
                IsCameraMotionDetectorUsed = secChannel.IsCamMDEnabled,
                IsEnabled = secChannel.IsMotionDetectorEnabled,
                ConfigurationMode = secChannel.MdConfigMode,
                StartEndEventEnabled = secChannel.MotionStartEndEventEnabled,
                DetectingZones = secChannel.Zones
            };
        }

        // PerspectiveSettings is sent only when PerspectiveEnable is set; otherwise the property
        // keeps its default.
        if (secChannel.PerspectiveEnable)
        {
            createCameraCommand.CameraInfo.PerspectiveSettings = secChannel.PerspectiveSettings;
        }

        return createCameraCommand;
    }
}
