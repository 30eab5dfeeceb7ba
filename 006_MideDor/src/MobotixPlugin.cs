/*
 * Registers the Mobotix device type with the plugin host: the static constructor enters each model
 * GUID and name into the device-type registry, and Initialize sets the camera log manager and then
 * registers the device type and its media stream descriptions. The device registration supplies
 * ONVIF discovery matched on the brand name, capabilities, one built-in analyst description, the
 * default network port, a factory that picks stream classes by stream format, and a hook that
 * pushes settings for MJPEG and MxPEG sub-streams. Three media stream descriptions follow: MJPEG
 * over HTTP, H.264 over RTSP and MxPEG over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Registration;
using Gardalor.CameraAnalytics;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Mobotix.Models.MobotixCam.Alarm;
using MobotixJpegStream = MobotixMjpegSubStream;
using MxPegStream = MobotixMxpegSubStream;
using MobotixPtzControl = MobotixPtzController;
using MobotixBuiltInAnalystDescription = TemperatureReceivingAnalystDescription;

public class MobotixPlugin : IPlugin
{
    public const string DeviceTypeGuidText = "AED2A65E-70E2-4e88-8F42-7E95BF8A4298";
    public const string BrandName = "Mobotix";

    /// <summary>
    /// RegDevs looks up DeviceTypeGuidText here, so removing that entry makes its lookup throw
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid = new Dictionary<Guid, string>()
    {
        {new Guid(DeviceTypeGuidText), BrandName}
    };

    /// <summary>
    /// Runs once before the class is first used, registering every entry of the map with the
    /// device-type registry.
    /// </summary>
    static MobotixPlugin()
    {
        foreach (var key in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNamesByGuid[key]);
        }
    }

    #region IPlugin Members


    public System.Guid Id
    {
        // A fixed GUID for the plugin itself, separate from the device-type GUID.
        get { return new Guid("64FAB448-620A-4d60-B3F6-23BEE7C6CED3"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string SoftwareName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // The log manager is assigned before RegDevs registers anything.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegDevs(host);
    }

    private static void RegDevs(IPluginHost host)
    {
        // Discovery matches devices against the brand name, ignoring case.
        var DevInfo = new DevType_RegInfo
        {
            GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None),
            DeviceTypeGuid = new Guid(DeviceTypeGuidText)
        };

        // Looks up the GUID just assigned, which yields BrandName from the single map entry.
        DevInfo.DevTypeModelName = ModelNamesByGuid[DevInfo.DeviceTypeGuid];
        DevInfo.DevTypeBrandName = BrandName;
        DevInfo.Capabilities = DevType_Capabilities.Audio |
                               DevType_Capabilities.PTZ |
                               DevType_Capabilities.Zoom |
                               DevType_Capabilities.DigitalInputs |
                               DevType_Capabilities.DigitalOutputs;

        // One built-in analyst description, of the type aliased above.
        DevInfo.CameraBuiltInAnalystDescriptions = new CameraBuiltInAnalystDescription[1];
        DevInfo.CameraBuiltInAnalystDescriptions[0] = new MobotixBuiltInAnalystDescription();

        DevInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>(1)
                                                     {
                                                         NetworkPortCatalog.DefaultPortDescriptor
                                                     };
        // Factory run with the connection and its sub-stream parameters: it fixes the PTZ and
        // relay controllers, then picks a stream class per channel stream type from the format of
        // the first and, when present, second sub-stream.
        DevInfo.GetCameraService = (connParam, connSubStreamsParams) =>
        {
            var mobotixAlarmSubStream = typeof(MobotixAlarmSubStream);

            var camera = new CameraService(connParam, connSubStreamsParams);

            camera._iPtzAndZoomMover = new MobotixPtzControl(connParam);
            // IO and Event use the same alarm sub-stream class.
            camera.StreamClasses[ChannelStreamTypes.IO] = mobotixAlarmSubStream;
            camera.StreamClasses[ChannelStreamTypes.Event] = mobotixAlarmSubStream;

            camera._iCameraIOController = new MobotixRelayControl(connParam);

            // Only the first sub-stream decides Primary and PrimarySecondary; a format other than
            // MJPEG, H.264 or MxPEG leaves both unset.
            if (connSubStreamsParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                // For MJPEG, the Primary class depends on whether the temperature analyst is
                // enabled for this connection.
                bool isTemperatureReceivingAnalyticsEnabled = ConnectionHelper.IsCameraBuiltInAnalystEnabled(connParam, CameraAnalystsConstants.TemperatureReceivingAnalystGuid);

                camera.StreamClasses[ChannelStreamTypes.Primary] = isTemperatureReceivingAnalyticsEnabled ? typeof(MobotixThermalFrameProvider) : typeof(MobotixJpegStream);
                camera.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(MxPegStream);
            }
            else if (connSubStreamsParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(H264Stream);
                camera.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(H264Stream);
            }
            else if (connSubStreamsParams[0].StreamFormat == VideoStreamFormats.MxPEG)
            {
                camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(MobotixCamMjpegImageTransport);
                camera.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(MobotixCamMjpegImageTransport);
            }

            // Extra streams are set only when exactly two sub-stream parameter sets are given; for
            // MxPEG the extra archive stream stays unset.
            if (connSubStreamsParams.Length == 2)
            {
                if (connSubStreamsParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MobotixJpegStream);
                    camera.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(MxPegStream);
                }
                else if (connSubStreamsParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(H264Stream);
                    camera.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(H264Stream);
                }
                else if (connSubStreamsParams[1].StreamFormat == VideoStreamFormats.MxPEG)
                {
                    camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MobotixCamMjpegImageTransport);
                }
            }

            // The temperature analyst GUID is mapped to the thermal frame provider whatever the
            // stream format.
            camera._registerdFunctionality[CameraAnalystsConstants.TemperatureReceivingAnalystGuid] = typeof(MobotixThermalFrameProvider);

            return camera;
        };

        // Settings are pushed only for MJPEG and MxPEG sub-streams; the hook returns true in every
        // case, including H.264, where nothing is sent.
        DevInfo.SetDeviceParameters = (conParams, subParams) =>
                      {
                          if (subParams.StreamFormat == VideoStreamFormats.MJPEG ||
                              subParams.StreamFormat == VideoStreamFormats.MxPEG)
                          {
                              MobotixJpegStream.SetCameraSettings(conParams, subParams);
                          }

                          return true;
                      };

        host.RegisterDevType(DevInfo);

        // MJPEG over HTTP lists all six channel stream types, with compression rate and frame rate
        // as extra parameters and frame rate as the device parameter.
        MediaStream_RegInfo mediaStreamInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = DevInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.HTTP
        };

        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                            ChannelStreamTypes.ExtraStream |
                                                            ChannelStreamTypes.PrimarySecondary |
                                                            ChannelStreamTypes.ExtraArchiveStream |
                                                            ChannelStreamTypes.IO |
                                                            ChannelStreamTypes.Event;

        mediaStreamInfo.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.MacroscopMpeg4_CompressionRate,
                                                                        DeviceParameters.MacroscopMpeg4_FrameRate};

        mediaStreamInfo.Capabilities.SupportedDeviceParameters = new[] { DeviceParameters.MacroscopMpeg4_FrameRate };


        host.RegisterMediaStreamInfo(mediaStreamInfo);

        // H.264 over RTSP lists the same six stream types and sets no parameter arrays.
        MediaStream_RegInfo mediaStreamInfoMobotixSdcard = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = DevInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RTSP
        };

        mediaStreamInfoMobotixSdcard.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                                         ChannelStreamTypes.ExtraStream |
                                                                         ChannelStreamTypes.PrimarySecondary |
                                                                         ChannelStreamTypes.ExtraArchiveStream |
                                                                         ChannelStreamTypes.IO |
                                                                         ChannelStreamTypes.Event;

        host.RegisterMediaStreamInfo(mediaStreamInfoMobotixSdcard);

        // The variable is reused for MxPEG, which omits ExtraArchiveStream, as the factory never
        // sets that class for an MxPEG second sub-stream.
        mediaStreamInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = DevInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.MxPEG,
            ConnectionType = NetworkConnectionTypes.HTTP
        };

        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                            ChannelStreamTypes.ExtraStream |
                                                            ChannelStreamTypes.PrimarySecondary |
                                                            ChannelStreamTypes.IO |
                                                            ChannelStreamTypes.Event;

        mediaStreamInfo.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.None,
                                                                        DeviceParameters.MacroscopMpeg4_Resolution};

        mediaStreamInfo.Capabilities.SupportedDeviceParameters = new[] { DeviceParameters.MacroscopMpeg4_Resolution };


        // This description goes through MediaStreamRegistrar.RegisterIfKnownFormat rather than
        // straight to host.RegisterMediaStreamInfo like the two before it.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, mediaStreamInfo);
    }
    #endregion
}
