/*
 * Registers two Si-Cam device types. The static constructor first puts both GUIDs and model names
 * into DeviceTypeRegistry. Initialize then registers the SC-Dxxx type through the
 * CameraTypeRegistration helper and builds the SC-DSxxx type by hand. The hand-built type maps the
 * motion detection, MJPEG and primary channels to stream classes, adding the secondary MJPEG and
 * extra channels when two sub-stream parameter sets are given. It then registers MJPEG, H.264 and
 * H.265 over RTSP over TCP.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Beward.Models.B_Series.Detection;
// SiCamSubStream: the built Beward RTSP stream (its RTSP port asked of /cgi-bin/rtsp_cgi, path /avC_S by stream type).
using SiCamSubStream = RtspStreamProviderPrimary;

class SibUsPlugin : IPlugin
{
    private const string NICE2099_1SIMPLE = "13B1A3FD-DF5C-4C74-BD60-589F57924D6D";
    private const string NICE2099_2DUAL = "47D28849-40F0-4E71-96C3-4A51F35ACD70";
    private const string BRAND_TITLE = "Si-Cam";

    /// <summary>
    /// Both register methods index this private map, so each GUID must be present or the lookup
    /// throws KeyNotFoundException.
    /// </summary>
    private static Dictionary<Guid, String> ModelNames = new Dictionary<Guid, string>()
    {
        { new Guid(NICE2099_1SIMPLE), "SC-Dxxx" },
        { new Guid(NICE2099_2DUAL), "SC-DSxxx" }
    };

    static SibUsPlugin()
    {
        foreach (Guid typeGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(typeGuid, ModelNames[typeGuid]);
        }
    }

    public Guid Id { get { return new Guid("E816AC9C-0D1E-473F-8526-44E5EC0E8E6D"); } }
    public string Name { get { return BRAND_TITLE; } }
    public string Vendor { get { return String.Empty; } }

    public void Initialize(IPluginHost host)
    {
        RegSibUs26xxA(host);
        RegSibUs20xxA(host);
    }

    private void RegSibUs26xxA(IPluginHost host)
    {
        var cameraGuid = new Guid(NICE2099_1SIMPLE);
        string model = ModelNames[cameraGuid];

        // Only the GUID, model and brand are passed; this method builds no streams or capabilities
        // for the type.
        CameraTypeRegistration.RegisterDeviceType(host, cameraGuid, model, BRAND_TITLE);
    }

    private void RegSibUs20xxA(IPluginHost host)
    {
        var cameraGuid = new Guid(NICE2099_2DUAL);

        var deviceType = new DevType_RegInfo()
        {
            DeviceTypeGuid = cameraGuid,
            DevTypeModelName = ModelNames[cameraGuid],
            DevTypeBrandName = BRAND_TITLE,
            Capabilities = DevType_Capabilities.Video | DevType_Capabilities.MultiformatStreamSupport | DevType_Capabilities.None,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { new ExternalNetworkPortDescriptor(BewardDeviceClient.DefaultPort, BewardDeviceClient.DefaultPort, "BewardBSeriesDataPortName", "BewardBSeriesDataPortComment", NetworkPortType.Tcp, System.Net.Sockets.ProtocolType.Tcp) },
            GetCameraService =
                (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
                {
                    CameraService service = new CameraService(conParam, subParams);
                    service.SubStreamTypes[ChannelStreamTypes.MotionDetection] = typeof(Beward_BSeries_MotionDetectionSubStream);
                    // The same SiCamSubStream type fills both the MJPEG channel and the primary
                    // channel.
                    service.SubStreamTypes[ChannelStreamTypes.Mjpeg] = typeof(SiCamSubStream);
                    service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(SiCamSubStream);
                    // The secondary MJPEG and extra channels are mapped only with exactly two
                    // parameter sets; with one or three, only the first pair is mapped.
                    if (subParams.Length == 2)
                    {
                        service.SubStreamTypes[ChannelStreamTypes.MjpegSecondary] = typeof(SiCamSubStream);
                        service.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(SiCamSubStream);
                    }
                    return service;
                },
        };
        host.RegisterDevType(deviceType);

        // One call passes all three formats with a single connection type and one capabilities
        // object that covers the five channel types mapped above.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, cameraGuid,
            new VideoStreamFormats[] { VideoStreamFormats.MJpeg, VideoStreamFormats.H264, VideoStreamFormats.H265 },
            NetworkConnectionTypes.RTSP_over_TCP,
            new MediaStream_Capabilities()
            {
                SupportedStreamTypes = ChannelStreamTypes.Mjpeg | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MotionDetection
            });
    }
}
