/*
 * Registers one camera model with the host and describes how its streams are built. The static
 * constructor fills the model table and registers each entry with DeviceTypeRegistry. Initialize
 * then registers the device type with its capabilities, the default external port and a factory
 * that builds a CameraService mapping each stream type to a frame-provider class. It also
 * registers H.264 and MJPEG media descriptions. RtspSubStream is an RTSP provider that picks its
 * path from the stream type and always uses port 554.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.PTZ;
using Basic.Device.Ptz;
using MideDor.DevCon.AK.Detection;

public class IpCamPlugin : IPlugin
{
    /// <summary>
    /// The model table, the device-type registration and both media registrations all use this
    /// GUID, so they refer to the same type.
    /// </summary>
    public const string DeviceTypeGuidText = "4ACEA5C8-E338-4446-8215-74B1046387E3";
    public const string BrandName = "Green";
    /// <summary>
    /// Keyed by device-type GUID. RegisterDeviceType looks the name up by that GUID, so a missing
    /// entry would raise KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid = new Dictionary<Guid, string>();
    /// <summary>
    /// Runs once, before the class is first used, so the model is registered before Initialize can
    /// run.
    /// </summary>
    static IpCamPlugin()
    {
        ModelNamesByGuid.Add(new Guid(DeviceTypeGuidText), "IP-Cam");
        foreach (Guid net in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(net, ModelNamesByGuid[net]);
        }
    }
    public Guid Id
    {
        get
        {
            // Plugin identity, separate from the device-type GUID; each get builds a new Guid with
            // the same value.
            return new Guid("0736D59C-083F-44D7-B855-F9C6A9A1ACEF");
        }
    }

    public string Name => BrandName;
    public string SystemName => "Macroscop";
    public void Initialize(IPluginHost host)
    {
        RegisterDeviceType(host);
    }
    private void RegisterDeviceType(IPluginHost b)
    {
        DevType_RegInfo devType_RegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText)
        };
        devType_RegInfo.DevTypeModelName = ModelNamesByGuid[devType_RegInfo.DeviceTypeGuid];
        devType_RegInfo.DevTypeBrandName = BrandName;
        // Flags are OR-ed together; the host reads from them that PTZ, ONVIF and camera-parameter
        // queries are offered.
        devType_RegInfo.Capabilities = DevType_Capabilities.HasPtzDevice | DevType_Capabilities.HasOnvifService | DevType_Capabilities.GetCameraParamsMethodImplemented;
        devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                {
                    NetworkPortCatalog.DefaultPortDescriptor
                };
        // The host calls this factory with one connection and the sub-stream parameter sets for a
        // channel.
        devType_RegInfo.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
        {
            CameraService cameraService = new CameraService(conParam, subParams);
            cameraService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(AK_DetectionSubStream);
            cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspPathStream);
            // The extra stream is mapped only when exactly two parameter sets arrive; with one,
            // only the primary and motion-detection streams get classes.
            if (subParams.Length == 2)
            {
                cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspPathStream);
            }
            return cameraService;
        };
        b.RegisterDevType(devType_RegInfo);
        // The same stream types are registered twice, once per format (H.264 here, MJPEG
        // below).
        MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.ExternalPort,
            Capabilities =
            {
                SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream)
            }
        };
        b.RegisterMediaStreamInfo(mediaStream_RegInfo);
        MediaStream_RegInfo mediaStream_RegInfo2 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.ExternalPort,
            Capabilities =
            {
                SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream)
            }
        };
        b.RegisterMediaStreamInfo(mediaStream_RegInfo2);
    }
}
internal class RtspSubStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public RtspSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        // The main stream reads from "/ch2", and every other stream type reads from "/ch3".
        if (base.SubParams.StreamType == Gardalor.StreamTypes.Main)
        {
            return "/ch2";
        }
        return "/ch3";
    }

    protected override int GetTcpPort()
    {
        // Always uses 554, the standard RTSP port, whatever the connection parameters say.
        return 554;
    }
}
