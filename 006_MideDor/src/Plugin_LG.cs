/*
 * Registers one device type that offers discovery, sound output, on-device storage and two stream
 * formats. The static constructor fills ModelNames and registers the model; Initialize then calls
 * RegisterDevType_LG. That method registers device info pointing at GetDiscoveryKit and at a
 * camera-service factory, then registers H264 and Mjpeg media info, both over RTSP with the same
 * stream-type set. The discovery kit pairs a Bonjour finder and an ONVIF finder with verificators
 * that use the two instance regexes.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators.RegularExpression;
// Joined to built classes doing the same work: the DNS-SD verificator = 003's RegexVerificator (the
// two regexes and flags), the relay outputs = the ONVIF relay outputs of DigitalOutputsAdapter2, the sub stream's
// sound receiver = the L-series RTSP stream.
using DsDeviceVerificator = RegexVerificator;
using RelayOutputsDevice = DigitalOutputsAdapter2;
using AudioStreamReceiver = VH_RealTimeFrameProviding_dH265;


/// <summary>
/// The regex fields and the packet-size constant are declared below but are used by the
/// registration code above; both are ready before Initialize runs.
/// </summary>
public class Plugin_LG : IPlugin
{
    public const string LgDeviceTypeGuid = "5986FC15-2F76-41B4-A2B3-03AD1D448CCC";
    public const string strDevTypeBrandName_LG = "LG";

    /// <summary>
    /// Holds one entry; the registration below reads it by the same GUID.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    static Plugin_LG()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(LgDeviceTypeGuid), "L-series");

        foreach (var _FirmwareTypeGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(_FirmwareTypeGuid, ModelNames[_FirmwareTypeGuid]);
        }
    }

    public Guid Id
    {
        get { return new Guid("859F7DAB-EFCC-468F-A4A6-71047FCED6D3"); }
    }

    public string Name
    {
        get { return strDevTypeBrandName_LG; }
    }

    public string Vendor
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        RegisterDevType_LG(host);
    }

    /// <summary>
    /// GetDiscoveryKit is passed as a delegate bound to this instance, so the kit is built only
    /// when the host calls it.
    /// </summary>
    private void RegisterDevType_LG(IPluginHost host)
    {
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(LgDeviceTypeGuid),
            DevTypeModelName = ModelNames[new Guid(LgDeviceTypeGuid)],
            DevTypeBrandName = strDevTypeBrandName_LG,
            GetDiscoveryKit = GetDiscoveryKit,
            Capabilities =
                DevType_Capabilities.DeviceParamsSupport |
                DevType_Capabilities.DeviceParamsSupport |
                DevType_Capabilities.Audio |
                DevType_Capabilities.OutputSound |
                DevType_Capabilities.Video,
            StorageType = DeviceStorageType.OnDevice,
            SupportedOutputSoundCodec = new G711AOutputSoundCodec(8000, _audioPacketSizeInMicroseconds),
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor,
            },
            GetCameraService = (conParam, subParams) =>
                {
                    // Each source object is built from the connection parameters;
                    // TruenCameraPtzControl takes the address, login and password as separate
                    // arguments and is assigned as ArchiveSourceProvider.
                    CameraService realTimeFrameProvider = new CameraService(conParam, subParams)
                    {
                        AlarmSource = new RelayOutputsDevice(conParam),
                        ArchiveSourceProvider = new TruenCameraPtzControl(conParam.Address, conParam.Login, conParam.Password),
                        CapabilitiesProvider = new VideoProfileProvider(conParam),
                        ArchiveProvider = new ArchiveQueryAdapter(conParam),
                    };

                    realTimeFrameProvider.StreamClasses[ChannelStreamTypes.IO] = typeof(VH_RealTimeFrameProviding_dH265);
                    // AudioStreamReceiver is an alias of VH_RealTimeFrameProviding_dH265, so this
                    // line and the four similar ones map IO, ExtraArchiveStream, MdStream, Primary
                    // and Extra2Stream to one class.
                    realTimeFrameProvider.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AudioStreamReceiver);
                    realTimeFrameProvider.StreamClasses[ChannelStreamTypes.MdStream] = typeof(VH_RealTimeFrameProviding_dH265);
                    realTimeFrameProvider.StreamClasses[ChannelStreamTypes.Primary] = typeof(VH_RealTimeFrameProviding_dH265);
                    realTimeFrameProvider.StreamClasses[ChannelStreamTypes.Extra2Stream] = typeof(VH_RealTimeFrameProviding_dH265);

                    // AudioDirect is the only stream type here that uses a different class.
                    realTimeFrameProvider.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(LG_AudioStreamSmartDataRequestHelper);

                    // ExtraStream and PrimarySecondary are mapped only when exactly two sub-stream
                    // parameters are given.
                    if (subParams.Length == 2)
                    {
                        realTimeFrameProvider.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(VH_RealTimeFrameProviding_dH265);
                        realTimeFrameProvider.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(VH_RealTimeFrameProviding_dH265);
                    }
                    return realTimeFrameProvider;
                },
        };
        host.RegisterDevType(devTypeRegInfo);

        MediaStream_RegInfo mediaStream_RegInfo_H264 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(LgDeviceTypeGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RTSP,
        };
        // Seven stream types are declared, among them ExtraStream and PrimarySecondary, which the
        // factory maps only in the two-sub-stream case.
        mediaStream_RegInfo_H264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream |
                ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        mediaStream_RegInfo_H264.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.Bitrate, DeviceParameters.Bitrate };
        mediaStream_RegInfo_H264.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStream_RegInfo_H264);

        // Repeats the H264 registration with the same stream types and parameter arrays; only
        // StreamFormat differs.
        MediaStream_RegInfo mediaStream_RegInfo_JPEG = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(LgDeviceTypeGuid),
            StreamFormat = VideoStreamFormats.Mjpeg,
            ConnectionType = NetworkConnectionTypes.RTSP,
        };
        mediaStream_RegInfo_JPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream |
                ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        mediaStream_RegInfo_JPEG.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.Bitrate, DeviceParameters.Bitrate };
        mediaStream_RegInfo_JPEG.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStream_RegInfo_JPEG);
    }

    /// <summary>
    /// Matches "LG" anywhere in the text, in any case.
    /// </summary>
    private readonly Regex regex_dsDevDescr_kw_isLg = new Regex("LG", RegexOptions.IgnoreCase);
    /// <summary>
    /// Unanchored, so it matches inside longer text: L, one or two word characters, three to five
    /// digits, then an optional word character. "L1234" matches as L, "1", "234", because \w also
    /// matches digits.
    /// </summary>
    private readonly Regex regex_dsDevDescr_kw_isL_series = new Regex(@"\s*L(\w{1,2})(\d{3,5})(\w{0,1})\s*", RegexOptions.IgnoreCase);

    /// <summary>
    /// At 8000 Hz, 1000 microseconds per packet is 1 ms, which is 8 G.711 samples per packet.
    /// </summary>
    private const int _audioPacketSizeInMicroseconds = 1000;

    /// <summary>
    /// Builds a new kit on each call; both verificators get the same two regexes with
    /// RegexVerificationFlags.All, and the kit carries a fixed credential.
    /// </summary>
    private DiscoveryKit GetDiscoveryKit()
    {
        DiscoveryKit dkLG = new DiscoveryKit();
        dkLG.AddTools(new BonjourFinder(),
            new DsDeviceVerificator(regex_dsDevDescr_kw_isLg,
                regex_dsDevDescr_kw_isL_series,
                RegexVerificationFlags.All));

        dkLG.AddTools(new OnvifDeviceFinder(),
            new OnvifDeviceVerificator(regex_dsDevDescr_kw_isLg,
                regex_dsDevDescr_kw_isL_series,
                RegexVerificationFlags.All));

        dkLG.AuthInformation = new System.Net.NetworkCredential("admin", "admin");
        return dkLG;
    }
}
