/*
 * Registers one camera model with the host: a 4G/Wi-Fi PTZ camera with an on-device archive. The
 * static constructor fills ViguardModelNames and registers each entry with DeviceTypeRegistry;
 * Initialize then sets the shared log manager and calls RegisterViguardCamera, which reads the
 * model name back from that dictionary. The registered GetCameraService delegate builds a
 * CameraService per call and maps each channel stream type to the sub-stream class that serves it,
 * and a matching MediaStream_RegInfo lists the stream types the device supports.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.UserManagement.Permissions;
using MideDor.DevCon.iTech.Models.iTech_IPe_PTZ.Detection;
// Its detection is a Caldabex 6xxx's (the 34567 detection port), as in ElexPlugin.
using iTech_IPe_PTZ_DetectionSubStream = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream;
// Its RTSP video (/main, /sub on 554): MainSubRtspStream.
using ViguardVideoStream = MainSubRtspStream;

/// <summary>
/// Сигнатура устройства
/// </summary>
public class ViguardPlugin : IPlugin
{
    public const string ViguardDevTypeId = "6329F33A-966A-411E-84FE-52E0CFBCEF24";
    public const string BrandName = "ViGUARD";

    /// <summary>
    /// Public and writable; the static constructor puts its one entry in before any static member
    /// is used or an instance is created, so RegisterViguardCamera can look the name up by the same
    /// GUID.
    /// </summary>
    public static Dictionary<Guid, string> ViguardModelNames = new Dictionary<Guid, string>();

    static ViguardPlugin()
    {
        ViguardModelNames.Add(new Guid(ViguardDevTypeId), "4G/Wi-Fi CAM");
        foreach (var id in ViguardModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(id,
                                              ViguardModelNames[
                                                  id]);
        }
    }

    #region IPlugin members

    public Guid Id
    {
        get
        {
            // A new Guid is built on each read, but always from the same string, so the value
            // never changes.
            return new Guid("2978B8DC-3C4F-4CD9-908B-415DF9D9A840");
        }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Vendor
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterViguardCamera(host);
    }

    #endregion

    private void RegisterViguardCamera(IPluginHost host)
    {
        // The port list adds the Caldabex alert port to the default one, and playback speeds come
        // from ArchiveSubStream4, the class that serves both archive stream types below.
        var devTypeInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(ViguardDevTypeId),
            DevTypeModelName = ViguardModelNames[new Guid(ViguardDevTypeId)],
            DevTypeBrandName = BrandName,
            Capabilities = DevType_Capabilities.IsCamera |
                           DevType_Capabilities.Ptz |
                           DevType_Capabilities.Ptz |
                           DevType_Capabilities.Archive |
                           DevType_Capabilities.Archive |
                           DevType_Capabilities.HasPtzDevice,
            StorageType = DeviceStorageType.OnDevice,
            ArchivePlaybackSpeeds = ArchiveSubStream4.SpeedSteps,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor,
                CaldabexAlertPlugin.CaldabexPortDescriptor
            },
            GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
            {
                // Each call gets its own CameraService and its own ArchiveFragmentProvider11, both
                // built from the same connection parameters.
                var cameraService =
                    new CameraService(conParam, subParams) {
                        ArchiveProvider = new ArchiveFragmentProvider11(conParam) };
                cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] =
                    typeof(iTech_IPe_PTZ_DetectionSubStream);

                cameraService.SubStreamTypes[ChannelStreamTypes.Primary] =
                    typeof(ViguardVideoStream);
                cameraService.SubStreamTypes[ChannelStreamTypes.Mjpeg] =
                    typeof(ViguardVideoStream);
                cameraService.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] =
                    typeof(ArchiveSubStream4);
                cameraService.SubStreamTypes[ChannelStreamTypes.SecondaryArchive] =
                    typeof(ArchiveSubStream4);
                // Second-stream types are mapped only for exactly two sub-stream parameter sets:
                // with one, or with three, ExtraStream and MjpegSecondary get no class here.
                if (subParams.Length == 2)
                {
                    cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] =
                        typeof(ViguardVideoStream);
                    cameraService.SubStreamTypes[ChannelStreamTypes.MjpegSecondary] =
                        typeof(ViguardVideoStream);
                }

                return cameraService;
            }
        };
        host.RegisterDevType(devTypeInfo);

        // Uses the GUID from devTypeInfo so both registrations name the same device type; the
        // supported types include ExtraStream and MjpegSecondary even though the delegate maps
        // them only in the two-parameter case.
        var streamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Both,
            Capabilities =
            {
                SupportedStreamTypes
                    = ChannelStreamTypes.Primary |
                      ChannelStreamTypes.ExtraStream |
                      ChannelStreamTypes.Mjpeg |
                      ChannelStreamTypes.MjpegSecondary |
                      ChannelStreamTypes.MdStream |
                      ChannelStreamTypes.PrimaryArchive |
                      ChannelStreamTypes.SecondaryArchive
            }
        };

        host.RegisterMediaStreamInfo(streamInfo);
    }
}
