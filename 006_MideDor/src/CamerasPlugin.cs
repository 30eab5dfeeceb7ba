/*
 * Registers one camera device type with the plugin host so that its channels stream MJPEG over
 * RTSP on TCP through Ch00Stream. The static constructor fills ModelNamesByGuid and records each
 * entry in DeviceTypeRegistry when the class is first used. Initialize then installs the host's
 * log manager and calls RegisterDeviceType, which reads the model name back from that dictionary
 * by the same GUID, so the key must exist before registration.
 */
using Gardalor;
using Gardalor.IpDevices.Registration;
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;

public class CamerasPlugin : IPlugin
{
    public const string DeviceTypeGuidText = "5BB19BCD-223B-4AF9-99D6-DF11F8743598";
    public const string BrandName = "NESS";
    /// <summary>
    /// Keyed by device type GUID; RegisterDeviceType indexes it directly, so a missing key throws
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid;

    static CamerasPlugin()
    {
        ModelNamesByGuid = new Dictionary<Guid, string>();

        ModelNamesByGuid.Add(new Guid(DeviceTypeGuidText), "Cameras");
        foreach (Guid key in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNamesByGuid[key]);
        }
    }

    public System.Guid Id
    {
        get
        {
            return new Guid("BA023E05-8472-4D99-8067-75083C30D6DD");
        }
    }

    public string Name
    {
        get
        {
            return BrandName;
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
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDeviceType(host);
    }

    private void RegisterDeviceType(IPluginHost b)
    {
        var regInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid(DeviceTypeGuidText) };
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = "NESS";

        regInfo.Capabilities = DevType_Capabilities.ExtendedParameters | DevType_Capabilities.SupportContrast | DevType_Capabilities.SupportBrightness;
        // Called per connection to build the camera service, mapping each stream kind to the frame
        // provider type that serves it.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            var cameraService = new CameraService(conParam, subParams);

            cameraService.StreamTypeMap[ChannelStreamTypes.Primary] = typeof(Ch00Stream);

            // The archive mapping is added only when exactly two substream parameter sets arrive;
            // with any other count only Primary is mapped.
            if (subParams.Length == 2)
                cameraService.StreamTypeMap[ChannelStreamTypes.PrimaryArchive] = typeof(Ch00Stream);

            return cameraService;
        };
        b.RegisterDevType(regInfo);

        var mediaStreamManager = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText),
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.RTSP_over_TCP
        };
        mediaStreamManager.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimaryArchive;
        b.RegisterMediaStreamInfo(mediaStreamManager);
    }
}
