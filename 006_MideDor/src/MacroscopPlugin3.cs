/*
 * Registers two camera models with the plugin host and tells it which stream provider class to
 * build for each configured stream. A static constructor fills ModelNames and registers each model
 * with DeviceTypeRegistry. Initialize then installs the host's log manager and calls one
 * registration method per model. Each method registers a device type with a camera-service factory
 * and a parameter-setting callback, then describes the media streams that model offers. One model
 * maps MJPEG and H.264 to the session-based providers; the other maps only H.264, to the RTSP
 * provider.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

public class MacroscopPlugin3 : IPlugin
{
    public const string Model09Guid = "87DBA880-2068-4F78-83D1-60999C5F295F";
    public const string Model3300Guid = "DEB60C3C-92F6-42AB-AFDC-218BAC85E357";
    public const string BrandName = "IPc";

    /// <summary>
    /// Keyed by the parsed model GUIDs. The registration methods look names up here, which relies
    /// on the static constructor having run; the language guarantees this before any instance is
    /// used.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

    /// <summary>
    /// Runs once per type, so Dictionary.Add never meets a duplicate key here.
    /// </summary>
    static MacroscopPlugin3()
    {
        ModelNames.Add(new Guid(Model09Guid), "IPc-09");
        ModelNames.Add(new Guid(Model3300Guid), "IPc-3300");

        foreach (Guid guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }

    #region IPlugin

    public Guid Id
    {
        // A new Guid is built on each read, always with the same value.
        get { return new Guid("EFF6D857-CAC3-4898-B55F-FFA572B37DFD"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Vendor
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // Assigned before either model is registered.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterModel09(host);
        RegisterModel3300(host);
    }

    void RegisterModel09(IPluginHost pluginHost)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        regInfo.DeviceTypeGuid = new Guid(Model09Guid);
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.Ptz | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.DeviceParamsSupport;
        // Factory the host calls per camera. subParams[0] decides the primary stream class, and
        // subParams[1], read only when exactly two entries are given, decides the extra stream
        // class. MJPEG maps to MjpegStreamProvider2 and H.264 to IpcH264StreamProvider; any other
        // format leaves that slot unset.
        regInfo.GetCameraService =
            (conParam, subParams) =>
            {
                var regFactory = new CameraService(conParam, subParams);

                if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                {
                    regFactory.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegStreamProvider2);
                }
                else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                {
                    regFactory.StreamClasses[ChannelStreamTypes.Primary] = typeof(IpcH264StreamProvider);
                }

                if (subParams.Length == 2)
                {
                    if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                    {
                        regFactory.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegStreamProvider2);
                    }
                    else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                    {
                        regFactory.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(IpcH264StreamProvider);
                    }
                }
                return regFactory;
            };

        // Dispatches by format to the matching provider's static SetCameraSettings and returns
        // true for every format, including ones with no handler.
        regInfo.SetDeviceParameters =
            (conParams, subParams) =>
            {
                if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                {
                    MjpegStreamProvider2.SetCameraSettings(conParams, subParams);
                }
                else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                {
                    IpcH264StreamProvider.SetCameraSettings(conParams, subParams);
                }
                return true;
            };

        pluginHost.RegisterDevType(regInfo);

        // One media-stream entry per supported format. Each allows both primary and extra streams
        // over RtspMulticast, with two-element parameter arrays.
        MediaStream_RegInfo msRegInfo = new MediaStream_RegInfo();
        msRegInfo.DeviceTypeGuid = new Guid(Model09Guid);
        msRegInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG;
        msRegInfo.ConnectionType = NetworkConnectionTypes.RtspMulticast;
        msRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        msRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        msRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        pluginHost.RegisterMediaStreamInfo(msRegInfo);

        // A new object is created for the H.264 entry rather than reusing the MJPEG one already
        // passed to the host.
        msRegInfo = new MediaStream_RegInfo();
        msRegInfo.DeviceTypeGuid = new Guid(Model09Guid);
        msRegInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
        msRegInfo.ConnectionType = NetworkConnectionTypes.RtspMulticast;
        msRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        msRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        msRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        pluginHost.RegisterMediaStreamInfo(msRegInfo);
    }

    void RegisterModel3300(IPluginHost pluginHost)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        regInfo.DeviceTypeGuid = new Guid(Model3300Guid);
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.Ptz | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.DeviceParamsSupport;
        // Same layout as the other model, but only H.264 streams get a provider class,
        // RtspStreamProvider3; any other format leaves the slot unset.
        regInfo.GetCameraService =
            (conParam, subParams) =>
            {
                var regFactory = new CameraService(conParam, subParams);

                if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                {
                    regFactory.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspStreamProvider3);
                }

                if (subParams.Length == 2)
                {
                    if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                    {
                        regFactory.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProvider3);
                    }
                }
                return regFactory;
            };
        // Only H.264 is dispatched, and the callback returns true whatever the format.
        regInfo.SetDeviceParameters =
            (conParams, subParams) =>
            {
                if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                {
                    RtspStreamProvider3.SetCameraSettings(conParams, subParams);
                }
                return true;
            };

        pluginHost.RegisterDevType(regInfo);

        // This model advertises a single H.264 media-stream entry.
        MediaStream_RegInfo msRegInfo = new MediaStream_RegInfo();
        msRegInfo.DeviceTypeGuid = new Guid(Model3300Guid);
        msRegInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
        msRegInfo.ConnectionType = NetworkConnectionTypes.RtspMulticast;
        msRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        msRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        msRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        pluginHost.RegisterMediaStreamInfo(msRegInfo);
    }

    #endregion
}
