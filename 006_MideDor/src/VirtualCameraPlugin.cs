/*
 * Registers two test device types that stand in for an IP camera: a plain virtual camera and a PTZ
 * one. The static constructor registers both model names with DeviceTypeRegistry, and Initialize
 * registers the plain model first, then the PTZ model, each as a device type followed by one or
 * more media stream descriptions keyed by the same GUID. The plain camera serves both Primary and
 * Mjpeg with MediaFrameStream; the PTZ camera serves only Primary with LiveStreamHandler and gets
 * a DvrPtzController2.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.UserManagement.Permissions;
using ChannelStreamTypes = Gardalor.IpDevices.ChannelStreamTypes;
using LiveStreamHandler = RealMonitorSubStream;


/// <summary>
/// Устройство имитирующее IP камеру. Испольщуется в тестовых целях.
/// </summary>
public class VirtualCameraPlugin : IPlugin
{
    private const string VirtCamDevTypeId = "036DCB41-B64A-403A-A92B-B173106A7000";
    private const string PtzVirtCamDevTypeId = "3937BCED-FFB7-401C-BE49-D9CE55830636";
    private const string BrandName = "Virtual Camera";

    /// <summary>
    /// Read-only and private, filled once in the static constructor; both register methods look
    /// their model name up here, so each GUID constant must have an entry.
    /// </summary>
    private static readonly Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

    static VirtualCameraPlugin()
    {
        ModelNames.Add(new Guid(VirtCamDevTypeId), "VirtCam 1.0");
        ModelNames.Add(new Guid(PtzVirtCamDevTypeId), "Ptz Virtual Ip Camera");
        foreach (var id in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(id,
                                              ModelNames[
                                                  id]);
        }

    }

    #region IPlugin members

    public Guid Id
    {
        get
        {
            return new Guid("8F7D342A-BA31-4782-A85C-9AB430051991");
        }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Vendor
    {
        get { return string.Empty; }
    }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterVirtualCamera(host);
        RegisterPtzVirtualCamera(host);
    }

    #endregion

    /// <summary>
    /// The PTZ model has no archive capability and no archive provider, and its only port
    /// descriptor is the default one.
    /// </summary>
    private void RegisterPtzVirtualCamera(IPluginHost host)
    {
        // Parsed once and reused for the name lookup and the stream registration, which keeps both
        // keyed by the same value.
        var devTypeGuid = new Guid(PtzVirtCamDevTypeId);
        var devTypeInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = devTypeGuid,
            DevTypeModelName = ModelNames[devTypeGuid],
            DevTypeBrandName = BrandName,
            Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.Ptz,
            ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor
            },
            GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
            {
                // Each service gets its own DvrPtzController2, created from that service's
                // connection parameters.
                var cameraService =
                    new CameraService(conParam, subParams)
                    {
                        PtzController = new DvrPtzController2(conParam)
                    };
                cameraService.SubStreamTypes[ChannelStreamTypes.Primary] =
                    typeof(LiveStreamHandler);
                return cameraService;
            }
        };
        host.RegisterDevType(devTypeInfo);

        // Only Primary is listed, matching the only sub-stream type the delegate maps; the format
        // is MJPEG over both connection types.
        var streamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Both,
            Capabilities =
            {
                SupportedStreamTypes
                    = ChannelStreamTypes.Primary
            }
        };

        host.RegisterMediaStreamInfo(streamInfo);
    }

    /// <summary>
    /// Registers the plain virtual camera as one device type with three stream descriptions that
    /// differ only in StreamFormat.
    /// </summary>
    private void RegisterVirtualCamera(IPluginHost host)
    {
        var devTypeInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(VirtCamDevTypeId),
            DevTypeModelName = ModelNames[new Guid(VirtCamDevTypeId)],
            DevTypeBrandName = BrandName,
            Capabilities = DevType_Capabilities.IsCamera,
            GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
            {
                // No PtzController or ArchiveProvider is set, in line with the IsCamera-only
                // capability.
                var cameraService = new CameraService(conParam, subParams);
                // Primary and Mjpeg share MediaFrameStream, which routes chunks by content type
                // rather than by stream type.
                cameraService.SubStreamTypes[ChannelStreamTypes.Primary] =
                    typeof(MediaFrameStream);
                cameraService.SubStreamTypes[ChannelStreamTypes.Mjpeg] =
                    typeof(MediaFrameStream);
                return cameraService;
            }
        };

        host.RegisterDevType(devTypeInfo);

        // MJPEG, MPEG4 and H264 are registered in turn for the same GUID, each limited to IP
        // connections and to Primary and Mjpeg.
        var mjpegStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(VirtCamDevTypeId),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
            {SupportedStreamTypes = ChannelStreamTypes.Primary |
                                    ChannelStreamTypes.Mjpeg}
        };

        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        var mpeg4StreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(VirtCamDevTypeId),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
            {SupportedStreamTypes = ChannelStreamTypes.Primary |
                                    ChannelStreamTypes.Mjpeg}
        };

        host.RegisterMediaStreamInfo(mpeg4StreamInfo);

        var h264StreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(VirtCamDevTypeId),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
            {SupportedStreamTypes = ChannelStreamTypes.Primary |
                                    ChannelStreamTypes.Mjpeg}
        };

        host.RegisterMediaStreamInfo(h264StreamInfo);

    }
}
