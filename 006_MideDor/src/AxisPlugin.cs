/*
 * Registers two camera models with the host. The static constructor records each model's GUID and
 * display name in ModelNames and in DeviceTypeRegistry. Initialize then registers, for each model,
 * a device type and its media stream formats. Both init methods index ModelNames with the same
 * GUID constants, so they depend on the constructor's entries. The first model is found by a
 * discovery pattern and picks its primary reader from the first sub-stream's format. The second
 * has no discovery kit, uses CgiVideoConnection for one or two sub-streams and takes its archive
 * source from DvrPtzController.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Registers the DALTENIA and DHD models under the "Merit Lilin" brand.
/// </summary>
public class AxisPlugin : IPlugin
{
    /// <summary>
    /// Both GUID strings key ModelNames and every registration below, so they must stay distinct.
    /// Dictionary.Add in the static constructor throws on a duplicate key.
    /// </summary>
    public const string DalteniaDeviceTypeGuid = "6AFF0C55-562D-4ff1-9AA2-6B8D1AF91FB6";
    public const string DhdDeviceTypeGuid = "AF7CC659-9651-40E8-9015-B0F3D038CDF5";

    public const string PluginName = "Merit Lilin";

    /// <summary>
    /// The static constructor fills this once, before the first use of any static member, so it is
    /// populated before either init method indexes it.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;
    static AxisPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        
        ModelNames.Add(new Guid(DalteniaDeviceTypeGuid), "DALTENIA-xxxx");
        ModelNames.Add(new Guid(DhdDeviceTypeGuid), "DHD-xxx");            

        // Each entry is also written to DeviceTypeRegistry, so adding a model to ModelNames
        // registers its name there too.
        foreach (var i in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(i, ModelNames[i]);
        }
    }

    public Guid Id
    {
        get { return new Guid("01157253-2FC6-4c46-A8B5-1F464F2E7633"); }
    }


    public string Name => PluginName;

    public string PlatformName => "Macroscop";


    /// <summary>
    /// Инициализация  плагина
    /// </summary>
    /// <param name="host">Хост-объект</param>
    public void Initialize(IPluginHost host)
    {
        // The host's camera log manager is assigned before either device type is registered.
        LogFacade.LogManager = host.GetCamerasLogManager();

        InitPanTiltAxis209(host);
        InitPanTiltAxis617(host);
    }


    private void InitPanTiltAxis209(IPluginHost host)
    {
        var devTypeRegInfo = new DevType_RegInfo();

        // The delegate builds a new kit on each call. The case-insensitive pattern accepts the
        // brand's two words joined by any whitespace and at most one hyphen.
        devTypeRegInfo.GetDiscoveryKit += () => new OnvifDiscoveryKit(new Regex("Merit\\s*-?\\s*Lilin", RegexOptions.IgnoreCase), null, null, default(RegexVerificationFlags));
        devTypeRegInfo.DeviceTypeGuid = new Guid(DalteniaDeviceTypeGuid);
        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = PluginName;
        devTypeRegInfo.Capabilities = DevType_Capabilities.Audio;
        devTypeRegInfo.GetCameraService += (conParam, subParams) =>
        {
            var camService = 
                new CameraService(conParam, subParams);

            // Only the first sub-stream is inspected. A format other than MJPEG or H264 leaves
            // Primary unmapped, and an empty subParams array throws here.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                camService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(HttpCameraStream3);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                camService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspH264SubStream);
            }
            return camService;
        };

        // Settings are pushed through the reader class that matches the stream format. The
        // delegate returns true in every case, including formats with no match.
        devTypeRegInfo.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            {
                HttpCameraStream3.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.H264)
            {
                RtspH264SubStream.SetCameraSettings(conParams, subParams);
            }
            return true;
        };
        host.RegisterDevType(devTypeRegInfo);


        // MJPEG is registered over HTTP and H264 over RTSP, the same two formats the
        // camera-service delegate maps to readers, each declaring only the Primary slot.
        var mediaStreamRegInfoMjpeg = new MediaStream_RegInfo();
        mediaStreamRegInfoMjpeg.DeviceTypeGuid = new Guid(DalteniaDeviceTypeGuid);
        mediaStreamRegInfoMjpeg.StreamFormat = VideoStreamFormats.MJPEG;
        mediaStreamRegInfoMjpeg.ConnectionType = NetworkConnectionTypes.HTTP;
        mediaStreamRegInfoMjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;

        // Both arrays have two elements, each left at the default value of DeviceParameters.
        mediaStreamRegInfoMjpeg.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamRegInfoMjpeg.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStreamRegInfoMjpeg);

        var mediaStreamRegInfoH264 = new MediaStream_RegInfo();
        mediaStreamRegInfoH264.DeviceTypeGuid = new Guid(DalteniaDeviceTypeGuid);
        mediaStreamRegInfoH264.StreamFormat = VideoStreamFormats.H264;
        mediaStreamRegInfoH264.ConnectionType = NetworkConnectionTypes.RTSP;
        mediaStreamRegInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;

        mediaStreamRegInfoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamRegInfoH264.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStreamRegInfoH264);
    }

    private static void InitPanTiltAxis617(IPluginHost host)
    {
        var devTypeRegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(DhdDeviceTypeGuid)
        };
        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = PluginName;
        // Unlike the first model, no discovery kit or SetDeviceParameters delegate is assigned
        // here.
        devTypeRegInfo.Capabilities = DevType_Capabilities.Ptz | DevType_Capabilities.MultiStream | DevType_Capabilities.ExternalNetworkPorts;
        devTypeRegInfo.GetCameraService += (conParam, subParams) =>
        {
            var camService = new CameraService(conParam, subParams)
            {
                ArchiveSourceProvider = new DvrPtzController(conParam),
            };

            camService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(CgiVideoConnection);
            // Secondary gets a reader only when exactly two sub-stream parameters are passed. With
            // one, only Primary is mapped.
            if (subParams.Length == 2)
            {
                camService.SubStreamTypes[ChannelStreamTypes.Secondary] = typeof(CgiVideoConnection);
            }

            return camService;
        };

        host.RegisterDevType(devTypeRegInfo);

        var mediaStreamRegInfoH264 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.HTTP,
        };

        // Both formats for this model run over HTTP and declare Primary and Secondary, the two
        // slots the camera-service delegate can fill.
        mediaStreamRegInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;
        host.RegisterMediaStreamInfo(mediaStreamRegInfoH264);

        var mediaStreamRegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.HTTP,
        };

        mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;
        host.RegisterMediaStreamInfo(mediaStreamRegInfo);
    }
}
