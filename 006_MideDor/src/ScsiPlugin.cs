/*
 * Registers one recorder model and describes its camera service and media streams to the host. The
 * static constructor registers the single GUID-to-name pair in DeviceTypeRegistry. Initialize then
 * sets the log manager and runs RegisterScsiNvr. That method fills a DevType_RegInfo by hand and
 * registers the device type. It then registers two media stream descriptions, H264 and MJPEG over
 * HTTP, which share the same GUID and stream type set. The camera service factory sends archive
 * requests to DvrArchiveSubStream and live requests to RealMonitorSubStream.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;

public class ScsiPlugin : Gardalor.IPlugin
{
    public const string SCSI_NVR = "DAD65196-1C12-45E1-8A0F-A0F3698D953D";
    public const string BrandName = "SCSI";

    public static Dictionary<Guid, string> ModelsNames;
    static ScsiPlugin()
    {
        //----------= Добавление доступных моделей =----------
        ModelsNames = new Dictionary<Guid, string>();
        ModelsNames.Add(new Guid(SCSI_NVR), "NVR");

        //Регистрация всех доступных моделей
        foreach (var model in ModelsNames.Keys)
            DeviceTypeRegistry.RegisterModel(model, ModelsNames[model]);
    }

    public Guid Id
    {
        get { return new Guid("70B510C0-8EF0-4594-B897-A088D4A48C13"); }
    }

    public string Name
    {
        //Возвращает имя плагина, чтобы потом показывать пользователю
        get { return BrandName; }
    }
    public string HardwareVendor => "Macroscop";

    public void Initialize(Gardalor.IPluginHost host)
    {
        // The host's camera log manager is assigned first, before any device type or stream is
        // registered.
        LogFacade.LogManager = host.GetCamerasLogManager();

        this.RegisterScsiNvr(host);
    }

    #region IPLUGIN
    private void RegisterScsiNvr(Gardalor.IPluginHost host)
    {
        DevType_RegInfo devRegInfo = new DevType_RegInfo();
        devRegInfo.DeviceTypeGuid = new Guid(SCSI_NVR);
        devRegInfo.DevTypeModelName = ScsiPlugin.ModelsNames[devRegInfo.DeviceTypeGuid];
        devRegInfo.DevTypeBrandName = BrandName;

        // Archive appears three times, but OR-ing the same flag again leaves the value as if it
        // were OR-ed once.
        devRegInfo.Capabilities = DevType_Capabilities.IsCamera
                                | DevType_Capabilities.DevType_DoHaveMultipleChannels
                                | DevType_Capabilities.Archive
                                | DevType_Capabilities.Archive
                                | DevType_Capabilities.Archive
                                | DevType_Capabilities.Discovery;
        // The archive lives on the recorder itself, which is why the camera service below gets a
        // DvrArchiveProvider built from the connection parameters.
        devRegInfo.StorageType = DeviceStorageType.OnDevice;
        // DvrArchiveSubStream plays at scale 1.000 only.
        devRegInfo.ArchivePlaybackSpeeds = new[] { 1d };

        // Only the catalog's default port descriptor is exposed for this device type.
        devRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };

        // Archive requests go to DvrArchiveSubStream; live main and substream requests go to
        // RealMonitorSubStream.
        devRegInfo.GetCameraService = (conParam, subParams) =>
        {
            // Each call creates a new service, so every channel connection gets its own archive
            // provider tied to its own parameters.
            var serv = new CameraService(conParam, subParams)
            {
                ArchiveProvider = new DvrArchiveProvider(conParam)
            };

            serv.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(DvrArchiveSubStream);
            serv.StreamClasses[ChannelStreamTypes.Mjpeg] = typeof(RealMonitorSubStream);
            serv.StreamClasses[ChannelStreamTypes.Primary] = typeof(RealMonitorSubStream);

            // The secondary types are mapped only when exactly two substream parameter sets are
            // passed; with one set, MjpegSecondary and ExtraStream stay unmapped even though the
            // stream infos below list them.
            if (subParams.Length == 2)
            {
                serv.StreamClasses[ChannelStreamTypes.MjpegSecondary] = typeof(RealMonitorSubStream);
                serv.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RealMonitorSubStream);
            }
            return serv;
        };
        // The device type is registered before the media stream descriptions that refer to its
        // GUID.
        host.RegisterDevType(devRegInfo);

        // The variable is reused for two descriptions that differ only in StreamFormat, so the
        // host knows about both H264 and MJPEG for the same stream types.
        MediaStream_RegInfo regInfo;

        regInfo = new MediaStream_RegInfo();
        regInfo.DeviceTypeGuid = new Guid(SCSI_NVR);
        regInfo.StreamFormat = VideoStreamFormats.H264;
        regInfo.ConnectionType = NetworkConnectionTypes.Http;
        regInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Mjpeg
                                                    | ChannelStreamTypes.MjpegSecondary
                                                    | ChannelStreamTypes.Primary
                                                    | ChannelStreamTypes.ExtraStream
                                                    | ChannelStreamTypes.PrimaryArchive;
        host.RegisterMediaStreamInfo(regInfo);

        regInfo = new MediaStream_RegInfo();
        regInfo.DeviceTypeGuid = new Guid(SCSI_NVR);
        regInfo.StreamFormat = VideoStreamFormats.MJPEG;
        regInfo.ConnectionType = NetworkConnectionTypes.Http;
        regInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Mjpeg
                                                    | ChannelStreamTypes.MjpegSecondary
                                                    | ChannelStreamTypes.Primary
                                                    | ChannelStreamTypes.ExtraStream
                                                    | ChannelStreamTypes.PrimaryArchive;
        host.RegisterMediaStreamInfo(regInfo);
    }
    #endregion
}
