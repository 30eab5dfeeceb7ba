using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.ArchivePlayback;
using Gardalor.IpDevices.Configuration;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using MideDor.DevCon.iTech.Models.iTech_IPe_PTZ.Detection;

/// <summary>
/// Registers a single pan-tilt device type with its stream classes, ports and audio codec when the
/// host loads the plugin.
/// </summary>
public class MacroscopPlugin41 : IPlugin
{
    public Guid Id
    {
        get { return new Guid("BA902F1D-C4AC-46E3-B69B-A0C90F786C95"); }
    }

    public string Name
    {
        get { return deviceBrand; }
    }
    public string Vendor
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // The logger must be set before registration so anything logged while registering has a
        // target.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterDeviceType(host);
    }

    void RegisterDeviceType(IPluginHost host)
    {
        var devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText)
        };
        // This lookup relies on the static constructor having already added this GUID to
        // ModelNames.
        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = deviceBrand;
        devTypeRegInfo.Capabilities = DevType_Capabilities.PTZ |
                                      DevType_Capabilities.FotoVideo |
                                      DevType_Capabilities.NetworkSpeakersIn;
        devTypeRegInfo.StorageType = DeviceStorageType.Local;
        devTypeRegInfo.ArchivePlaybackSpeeds = ArchiveSubStream4.SpeedSteps;
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
                                                            {
                                                                NetworkPortCatalog.DefaultPortDescriptor,
                                                                CaldabexPlugin.CaldabexDetectionPort
                                                            };
        devTypeRegInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(320);
        // Runs once for each camera the host creates; every camera gets its own stream-type map.
        devTypeRegInfo.GetCameraService = (conParam, subParams) =>
        {
            var dev = new CameraService(conParam, subParams)
            {
                dCon = new ArchiveFragmentProvider11(conParam)
            };
            dev.StreamClasses[ChannelStreamTypes.DetectionVideoH264] = typeof(iTech_IPe_PTZ_DetectionSubStream);
            dev.StreamClasses[ChannelStreamTypes.DetectionVideoMJpeg] = typeof(iTech_IPe_PTZ_DetectionSubStream);
            dev.StreamClasses[ChannelStreamTypes.DetectionVideoH265] = typeof(iTech_IPe_PTZ_DetectionSubStream);

            dev.StreamClasses[ChannelStreamTypes.VideoMJpeg] = typeof(iTech_IPe_PTZ_MediaSourceSubStream);
            dev.StreamClasses[ChannelStreamTypes.VideoH264] = typeof(iTech_IPe_PTZ_MediaSourceSubStream);

            dev.StreamClasses[ChannelStreamTypes.Archive] = typeof(ArchiveSubStream4);
            dev.StreamClasses[ChannelStreamTypes.ArchiveAudio] = typeof(ArchiveSubStream4);

            // Sub and Sub1 are mapped only when exactly two sub-stream parameter sets are
            // supplied. With any other count, requests for those stream types find no class in
            // this map.
            if (subParams.Length == 2)
            {
                dev.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(iTech_IPe_PTZ_MediaSourceSubStream);
                dev.StreamClasses[ChannelStreamTypes.Sub1] = typeof(iTech_IPe_PTZ_MediaSourceSubStream);
            }
            return dev;
        };
        host.RegisterDevType(devTypeRegInfo);

        var mediaRegInfo = new MediaStream_RegInfo
                           {
                               ConnectionType = NetworkConnectionTypes.Unicast_RTPoverUDP | NetworkConnectionTypes.Multicast_RTP,
                               DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
                               StreamFormat = VideoStreamFormats.H264 | VideoStreamFormats.MJpeg
                           };
        // These flags should match the stream types mapped in GetCameraService; a type listed here
        // with no mapped class has nothing to open it.
        mediaRegInfo.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.VideoH264 |
            ChannelStreamTypes.VideoMJpeg |
            ChannelStreamTypes.ExtraStream |
            ChannelStreamTypes.DetectionVideoH264 |
            ChannelStreamTypes.DetectionVideoMJpeg |
            ChannelStreamTypes.DetectionVideoH265 |
            ChannelStreamTypes.Archive |
            ChannelStreamTypes.ArchiveAudio;
        host.RegisterMediaStreamInfo(mediaRegInfo);
    }

    #region Fields

    public const string DeviceTypeGuidText = "02B25496-82AD-47D4-B453-9F55302AB1AF";

    public const string deviceBrand = "EDS";

    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

    #endregion Fields

    /// <summary>
    /// Runs before any instance exists, so the model is in DeviceTypeRegistry and ModelNames before
    /// Initialize reads them.
    /// </summary>
    static MacroscopPlugin41()
    {
        ModelNames.Add(new Guid(DeviceTypeGuidText), "EVDA");
        foreach (var devTypeGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(devTypeGuid, ModelNames[devTypeGuid]);
        }
    }
}
