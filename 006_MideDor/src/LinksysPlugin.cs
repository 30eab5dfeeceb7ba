/*
 * Registers a single camera model with the host. The static constructor records its GUID and name
 * in ModelNames and DeviceTypeRegistry. Initialize then registers one device type with a discovery
 * pattern, a camera-service factory, a settings delegate and two media stream formats. The factory
 * maps MJPEG sub-streams to MjpegCgiStream and MPEG4 sub-streams to MediaSavStream. It puts the
 * first sub-stream in the Primary slots and the second in the Extra slots. The stream types
 * declared for each format match the slots that format can fill.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class LinksysPlugin : IPlugin
{
    public const string WvcDeviceTypeGuid = "0E5FF61C-5491-4FCE-8563-550D1708958C";
    
    public const string PluginName = "Linksys";

    public static Dictionary<Guid, string> ModelNames;
    /// <summary>
    /// Runs once before the first use of any static member, so ModelNames holds the entry before
    /// InitLinksys indexes it.
    /// </summary>
    static LinksysPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(WvcDeviceTypeGuid), "WVC80N");                      

        foreach (var i in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(i, ModelNames[i]);
        }
    }

    public Guid Id
    {
        get { return new Guid("51517B47-8C91-4441-9576-93E77C6C0899"); }
    }


    public string Name => PluginName;

    public string PlatformName => "Macroscop";


    /// <summary>
    /// Инициализация  плагина
    /// </summary>
    /// <param name="host">Хост-объект</param>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        
        InitLinksys(host);

    }

    private void InitLinksys(IPluginHost host)
    {
        var devTypeRegInfo = new DevType_RegInfo();

        // The case-insensitive pattern matches the brand name with any whitespace and at most one
        // hyphen between its two parts, and a new kit is built per call.
        devTypeRegInfo.GetDiscoveryKit += () => new OnvifDiscoveryKit(new Regex("Link\\s*-?\\s*sys", RegexOptions.IgnoreCase), null, null, default(RegexVerificationFlags));
        devTypeRegInfo.DeviceTypeGuid = new Guid(WvcDeviceTypeGuid);
        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = PluginName;
        // DualMediaStream goes with the factory below, which can map a second sub-stream.
        devTypeRegInfo.Capabilities = DevType_Capabilities.Audio | DevType_Capabilities.DualMediaStream;
        devTypeRegInfo.GetCameraService += (conParam, subParams) =>
        {
            var camService =
                new CameraService(conParam, subParams);
            
            // The first sub-stream's format decides the primary reader; MPEG4 also sets the main
            // sound stream type (PrimarySecondary) to the same reader.
            if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
            {   
                camService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(MjpegCgiStream);
            }
            else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
            {
                camService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(MediaSavStream);
                camService.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(MediaSavStream);
            }

            // A second sub-stream fills the Extra slots in the same way. Any other count, or a
            // format other than MJPEG or MPEG4, leaves those slots unmapped, and an empty
            // subParams array throws at the first index above.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                {
                    camService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(MjpegCgiStream);
                }
                else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
                {
                    camService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(MediaSavStream);
                    camService.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(MediaSavStream);
                }
            }

            return camService;
        };

        // Only MJPEG and MPEG4 have a settings call. The delegate returns true for every format.
        devTypeRegInfo.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
            {
                MjpegCgiStream.SetCameraSettings(conParams, subParams);

            }
            else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
            {
                MediaSavStream.SetCameraSettings(conParams, subParams);

            }
            return true;
        };
        host.RegisterDevType(devTypeRegInfo);                                  


        var mediaStreamRegInfoMjpeg= new MediaStream_RegInfo();
        mediaStreamRegInfoMjpeg.DeviceTypeGuid = new Guid(WvcDeviceTypeGuid);
        mediaStreamRegInfoMjpeg.StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG;
        mediaStreamRegInfoMjpeg.ConnectionType = NetworkConnectionTypes.HTTP;
        // MJPEG declares only Primary and ExtraStream, since the factory never places
        // MjpegCgiStream in the sound or archive slots.
        mediaStreamRegInfoMjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;

        mediaStreamRegInfoMjpeg.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamRegInfoMjpeg.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStreamRegInfoMjpeg);

        var mediaStreamRegInfoH264 = new MediaStream_RegInfo();
        mediaStreamRegInfoH264.DeviceTypeGuid = new Guid(WvcDeviceTypeGuid);
        // This second registration is MPEG4 over RTSP. It declares all four slots the factory can
        // fill with MediaSavStream.
        mediaStreamRegInfoH264.StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4;
        mediaStreamRegInfoH264.ConnectionType = NetworkConnectionTypes.RTSP;
        mediaStreamRegInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;

        mediaStreamRegInfoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamRegInfoH264.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStreamRegInfoH264);

        
    }

}
