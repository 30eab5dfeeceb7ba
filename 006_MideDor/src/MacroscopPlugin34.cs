/*
 * Registers one RTSP/RTP device type with the host. The static constructor records its model name
 * in DeviceTypeRegistry. Initialize then hands the host a registration record, the video formats
 * and the channel types the device supports. The record carries a factory delegate that builds a
 * CameraService in which every mapped channel type uses RtspRtpFrameProvider. The same GUID text
 * keys the static dictionary, the registration record and the media stream registration, so all
 * three must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

public class MacroscopPlugin34 : IPlugin
{
    public const string DeviceTypeGuidText = "3C3CB287-3365-452c-ACF3-9758CECABF4B";

    public const string DeviceTypeName = "RTSP/RTP device";

    /// <summary>
    /// Maps a device type GUID to its model name. The static constructor fills it with a single
    /// entry, and RegisterDeviceType reads it back by the same GUID.
    /// </summary>
    public static Dictionary<Guid, string> DeviceTypeNames;

    /// <summary>
    /// Runs once before the type is first used, so the model is in DeviceTypeRegistry before any
    /// instance exists or Initialize runs.
    /// </summary>
    static MacroscopPlugin34()
    {
        DeviceTypeNames = new Dictionary<Guid, string>();
        DeviceTypeNames.Add(new Guid(DeviceTypeGuidText), DeviceTypeName);
        foreach (Guid current in DeviceTypeNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(current, DeviceTypeNames[current]);
        }
    }

    public Guid Id
    {
        get
        {
            // A new Guid is parsed on every read, but from constant text, so the plugin Id is the
            // same each time.
            return new Guid("0F7B2E74-81D8-4619-B520-7E87E7B299CB");
        }
    }

    public string Name
    {
        get
        {
            return DeviceTypeName;
        }
    }

    public string VendorName
    {
        get
        {
            return "Macroscop";
        }
    }

    public void Initialize(IPluginHost host)
    {
        // The host's camera log manager is installed before the device type registration starts.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDeviceType(host);
    }

    private void RegisterDeviceType(IPluginHost b)
    {
        DevType_RegInfo devType_RegInfo = new DevType_RegInfo();
        devType_RegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        // This lookup cannot miss, because the key comes from the same GUID text the static
        // constructor added.
        devType_RegInfo.DevTypeModelName = DeviceTypeNames[devType_RegInfo.DeviceTypeGuid];
        devType_RegInfo.DevTypeBrandName = DeviceTypeName;
        devType_RegInfo.Capabilities = (DevType_Capabilities.AutoProbing | DevType_Capabilities.SoundSupported | DevType_Capabilities.NetworkChannelScanning | DevType_Capabilities.MediaStreamConfigurable);
        // Factory handed to the host. ConnectionHelper.FillAuthDataFromRtspUrlIfExist runs on
        // conParam before CameraService is constructed from it. The three main channel types are
        // always mapped. The auxiliary, second auxiliary and snapshot pairs are mapped only when
        // subParams contains a SubStream1, SubStream2 or Jpeg entry respectively.
        devType_RegInfo.GetCameraService = delegate (Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            ConnectionHelper.FillAuthDataFromRtspUrlIfExist(conParam);
            CameraService cameraService = new CameraService(conParam, subParams);
            cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspRtpFrameProvider);
            cameraService.StreamProviderTypes[ChannelStreamTypes.Main_WithSound] = typeof(RtspRtpFrameProvider);
            cameraService.StreamProviderTypes[ChannelStreamTypes.Main_Digital] = typeof(RtspRtpFrameProvider);
            // Enumerable.Any throws ArgumentNullException if subParams is null; an empty array
            // just leaves these channels unmapped.
            if (Enumerable.Any<SubStreamParameters>(subParams, (SubStreamParameters x) => x.StreamType == StreamTypes.SubStream1))
            {
                cameraService.StreamProviderTypes[ChannelStreamTypes.Auxiliary] = typeof(RtspRtpFrameProvider);
                cameraService.StreamProviderTypes[ChannelStreamTypes.Auxiliary_WithSound] = typeof(RtspRtpFrameProvider);
            }
            if (Enumerable.Any<SubStreamParameters>(subParams, (SubStreamParameters x) => x.StreamType == StreamTypes.SubStream2))
            {
                cameraService.StreamProviderTypes[ChannelStreamTypes.Auxiliary2] = typeof(RtspRtpFrameProvider);
                cameraService.StreamProviderTypes[ChannelStreamTypes.Auxiliary2_WithSound] = typeof(RtspRtpFrameProvider);
            }
            if (Enumerable.Any<SubStreamParameters>(subParams, (SubStreamParameters x) => x.StreamType == StreamTypes.Jpeg))
            {
                cameraService.StreamProviderTypes[ChannelStreamTypes.Snapshot] = typeof(RtspRtpFrameProvider);
                cameraService.StreamProviderTypes[ChannelStreamTypes.Snapshot_WithSound] = typeof(RtspRtpFrameProvider);
            }
            return cameraService;
        };
        // The device type is registered before its media streams, which use the same GUID.
        b.RegisterDevType(devType_RegInfo);
        VideoStreamFormats[] supportedVideoStreamFormats = new VideoStreamFormats[]
        {
            VideoStreamFormats.MPEG4,
            VideoStreamFormats.MJPEG,
            VideoStreamFormats.Mpeg2,
            VideoStreamFormats.H264
        };
        // These are the same nine channel types the factory can map, including the conditional
        // auxiliary and snapshot ones.
        ChannelStreamTypes supportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Main_WithSound | ChannelStreamTypes.Auxiliary | ChannelStreamTypes.Auxiliary_WithSound | ChannelStreamTypes.Snapshot | ChannelStreamTypes.Snapshot_WithSound | ChannelStreamTypes.Main_Digital | ChannelStreamTypes.Auxiliary2 | ChannelStreamTypes.Auxiliary2_WithSound;
        MediaStreamRegistrationExtensions.RegisterMediaStreams(b, new Guid(DeviceTypeGuidText), supportedVideoStreamFormats, NetworkConnectionTypes.TCP, new MediaStream_Capabilities
        {
            SupportedStreamTypes = supportedStreamTypes
        });
    }
}
