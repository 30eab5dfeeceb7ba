/*
 * Registers four device types of one brand with the plugin host: an IP camera, an NVR and two DVR
 * firmware lines. The static constructor fills ModelNames and registers each GUID's model name,
 * and each Register method later reads its name from that table. The IP camera, the NVR and the
 * 1.3.x DVR go through shared registration helpers. The 1.0.x DVR is described here in full:
 * capabilities, storage type, port, a camera service factory and its media stream formats.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Archive;
using Gardalor.IpDevices.CamerasManager;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Storage;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.Manufacturers.LG;
using Gardalor.IpDevices.CamerasManager.Streaming;
// The NVR types' archive fragment lister (NvrTypeRegistration.cs): the plain ArchiveQueryBase2 search TimezoneArchiveStream reads too.
using NvrArchiveProvider = MideDorArchiveSourceProvider;

public class DeviceRegistrationPlugin2 : IPlugin
{
    private const string BrandName = "HI SHARP";
    private const string IpCameraTypeGuid = "00CE1965-A37B-45FE-AF61-9CF95FBBF00C";
    private const string NvrTypeGuid = "D139B331-0B75-4D10-9355-34A71D4297F3";
    private const string Dvr13TypeGuid = "DC338783-6DCA-4E41-BB5C-4758E6B9E1AB";
    private const string Dvr10TypeGuid = "4106B058-56A8-4FD7-B66B-1A71C4BD2F00";

    /// <summary>
    /// Maps each type GUID to its model name; it is filled once in the static constructor and only
    /// read afterwards.
    /// </summary>
    private static readonly Dictionary<Guid, string> ModelNames;

    public Guid Id
    {
        get
        {
            return new Guid("0F60EB20-DCD2-49FE-8AE0-E4895124E098");
        }
    }

    public string Name
    {
        get
        {
            return BrandName;
        }
    }
    public string Description
    {
        get
        {
            return string.Empty;
        }
    }

    public void Initialize(IPluginHost host)
    {
        // The log manager comes from the host and is assigned before any device type is
        // registered.
        LogFacade.LogManager =
            host.GetCamerasLogManager();

        RegisterIpCamera(host);

        RegisterNvr(host);

        RegisterDvr10(host);

        RegisterDvr13(host);
    }

    static DeviceRegistrationPlugin2()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(IpCameraTypeGuid), "IPCAM");
        ModelNames.Add(new Guid(NvrTypeGuid), "NVR");
        ModelNames.Add(new Guid(Dvr10TypeGuid), "DVR fw: 1.0.x");
        ModelNames.Add(new Guid(Dvr13TypeGuid), "DVR fw: 1.3.x");

        // This runs before the first instance is created or any static member is used, so the
        // model names are registered before Initialize can run.
        foreach (Guid guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }

    private static void RegisterNvr(IPluginHost host)
    {
        Guid guid = new Guid(NvrTypeGuid);

        // Indexer lookup: a GUID missing from ModelNames would throw KeyNotFoundException instead
        // of registering a nameless type.
        string modelName = ModelNames[guid];

        NvrTypeRegistration.RegisterNvrDevice(
            host,
            guid,
            BrandName,
            modelName, null, null);
    }

    private static void RegisterDvr13(IPluginHost host)
    {
        Guid guid = new Guid(Dvr13TypeGuid);

        string modelName = ModelNames[guid];

        MultiChanDeviceRegistrar.RegisterCameraType(
            host,
            guid,
            BrandName,
            modelName);
    }

    private static void RegisterIpCamera(IPluginHost host)
    {
        Guid guid = new Guid(IpCameraTypeGuid);

        string modelName = ModelNames[guid];

        DeviceTypeRegistration.Register(host,
            guid,
            BrandName,
            modelName, null, null);
    }

    private static void RegisterDvr10(IPluginHost host)
    {
        Guid guid = new Guid(Dvr10TypeGuid);

        DevType_RegInfo regInfo = new DevType_RegInfo();
        regInfo.DeviceTypeGuid = guid;
        regInfo.DevTypeModelName = ModelNames[guid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities =
            (DevType_Capabilities)
            ((long)DevType_Capabilities.RESERVED +
             (long)DevType_Capabilities.ExternalNetworkPorts +
             (long)DevType_Capabilities.Archive);

        regInfo.StorageType = DeviceStorageType.DVR;

        // Playback on this type is offered at normal speed only.
        regInfo.ArchivePlaybackSpeeds = new double[] { 1 };

        regInfo.ExternalNetworkPortDescriptors =
            new List<ExternalNetworkPortDescriptor>()
            {
                NetworkPortCatalog.DefaultPortDescriptor,
            };

        // Called with a channel's connection and sub-stream parameters, this builds a new
        // CameraService on each call and tells it which stream class serves each stream kind.
        regInfo.GetCameraService =
            delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, 
				Gardalor.RealTimeFrameProviding.SubStreamParameters[] subStreamParams)
            {
				var res = new CameraService(conParams, subStreamParams);

				// The analytics controller source is the NVR archive provider, constructed from
				// this channel's connection parameters.
				res.AnalystControllerSource = new NvrArchiveProvider(conParams);

				res.StreamTypeMap = new Dictionary<ChannelStreamTypes, Type>();
				res.StreamTypeMap[ChannelStreamTypes.Primary] = typeof(NvrLiveSubStream);
                res.StreamTypeMap[ChannelStreamTypes.PrimarySecondary] = typeof(NvrLiveSubStream);
                res.StreamTypeMap[ChannelStreamTypes.PrimaryArchive] = typeof(TimezoneArchiveStream);

                // The extra stream entries are added only when exactly two sub-stream parameter
                // sets are given; with any other count those kinds get no mapping.
                if (subStreamParams.Length == 2)
                {
                    res.StreamTypeMap[ChannelStreamTypes.ExtraStream] = typeof(NvrLiveSubStream);
                    res.StreamTypeMap[ChannelStreamTypes.ExtraArchiveStream] = typeof(NvrLiveSubStream);
                }
				return res;
            };

        host.RegisterDevType(regInfo);

		// Declares MJPEG as the only video format, reached through an external network port, and
		// lists the stream kinds the type accepts as a flag set.
		MediaStreamRegistrationExtensions.RegisterMediaStreams(
			host,
			guid,
			new VideoStreamFormats[] { VideoStreamFormats.MJPEG },
			NetworkConnectionTypes.ExternalPort,
			new MediaStream_Capabilities()
			{
				SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.PrimaryArchive)
			}
		);
    }
}
