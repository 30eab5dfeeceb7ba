/*
 * Registers one Qihan device type that supports PTZ and sound output, with G.711 A-law as its
 * playback codec. It also registers two RTSP media stream entries, one H264 and one MJPEG. The
 * static constructor adds each model name to DeviceTypeRegistry. Initialize sets the log manager
 * before RegisterDevices runs. The device type's factory delegate creates a CameraService per
 * connection. In that service every mapped stream kind uses DefaultSubStream, the keep-alive
 * variant of QihanCamera.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Basic.Utils.Threading;

public class QihanPlugin : Gardalor.IPlugin
{
    public const string QihanGuid = "45D6D21E-89DA-4F17-8AD6-18CE0C3DDBD9";

    public const string BRAND_NAME = "Qihan";

    /// <summary>
    /// A single guid maps to one string that lists several models; RegisterDevices reads it back by
    /// QihanGuid, so that key must stay present.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid = new Dictionary<Guid, string>()
    {
        { new Guid(QihanGuid), "QH-NV333, QH-NW35x-(P), QH-ND361-P"}
    };

    static QihanPlugin()
    {
        foreach (Guid key in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNamesByGuid[key]);
        }
    }

    public Guid Id { get { return new Guid("9D026510-5149-4DB9-B739-93C1773EDD2A"); } }
    public string Name { get { return BRAND_NAME; } }

    public string ProviderName { get { return "Macroscop"; } }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterDevices(host);
    }

    private void RegisterDevices(IPluginHost b)
    {
        DevType_RegInfo d = new DevType_RegInfo();
        d.DeviceTypeGuid = new Guid(QihanGuid);
        d.DevTypeModelName = ModelNamesByGuid[d.DeviceTypeGuid];
        d.DevTypeBrandName = BRAND_NAME;
        d.Capabilities =
            DevType_Capabilities.RESERVED              | // reserved bit
            DevType_Capabilities.Ptz                   | // device supports PTZ control
            DevType_Capabilities.OutputSound;    // device supports audio playback

        // Only the catalog's default port is declared; PTZ controllers built by QihanCamera read
        // the port stored under key 5000.
        d.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        
        // Pairs with the OutputSound capability: this is the codec the device is declared to
        // accept for playback.
        d.SupportedOutputSoundCodec = new G711AOutputSoundCodec();

        d.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
        {
            CameraService qc = new CameraService(conParam, subParams);

            // Primary and MdStream are mapped for any number of sub-streams, even when only one is
            // given.
            qc.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(DefaultSubStream);
            qc.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(DefaultSubStream);

            // The extra stream gets a class only with exactly two sub-streams; for any other count
            // ExtraStream stays unmapped.
            if (subParams.Length == 2)
            {
                qc.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(DefaultSubStream);
                qc.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(DefaultSubStream);
            }

            return qc;
        };

        b.RegisterDevType(d);

        // Первый поток: RTSP/H264
        MediaStream_RegInfo m0 = new MediaStream_RegInfo();
        m0.DeviceTypeGuid = new Guid(QihanGuid);
        m0.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
        m0.ConnectionType = NetworkConnectionTypes.Rtsp;
        m0.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | Gardalor.IpDevices.ChannelStreamTypes.MdStream | Gardalor.IpDevices.ChannelStreamTypes.MdStream;
        // Two-element arrays whose slots hold the default value of DeviceParameters until filled.
        m0.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        m0.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        b.RegisterMediaStreamInfo(m0);

        // Второй поток: RTSP/MJPEG
        MediaStream_RegInfo m1 = new MediaStream_RegInfo();
        m1.DeviceTypeGuid = new Guid(QihanGuid);
        m1.StreamFormat = Gardalor.Config.VideoStreamFormats.JPEG;
        m1.ConnectionType = NetworkConnectionTypes.Rtsp;
        // MJPEG is offered only for ExtraStream and MdStream, so the primary stream can be
        // configured only as H264.
        m1.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | Gardalor.IpDevices.ChannelStreamTypes.MdStream;
        m1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        m1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        b.RegisterMediaStreamInfo(m1);
    }
}
