/*
 * Registers three camera models under one brand with the host. The static constructor builds the
 * shared PTZ port descriptor, fills ModelNames and records each model in DeviceTypeRegistry;
 * Initialize then points LogFacade at the host's camera log manager and runs the bullet, WDR and
 * PTZ registrations. Each registration adds a DevType_RegInfo with capabilities and a
 * camera-service factory, then RTSP media-stream records under the same GUID. Both using aliases
 * name RtspStreamProviderPrimary, so every stream type mapped here resolves to that one class
 * unless an alias is changed.
 */
using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Registration;
using OdisStreamProvider = RtspStreamProviderPrimary;
using OdisWdrStreamProvider = RtspStreamProviderPrimary;

public class MacroscopPlugin32 : Gardalor.IPlugin
{
    #region Fields

    /// <summary>
    /// Shared by all instances and set only in the static constructor; RegisterPtzModel is the only
    /// method that lists it.
    /// </summary>
    static Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor PtzPortDescriptor = null;

    public const string WdrModelGuid = "D40C4D87-650A-4FC8-B980-C14296E52CBE";
    public const string BulletModelGuid = "2F69EA09-0E7B-4656-9B8A-5FE477037FC7";
    public const string PtzModelGuid = "ACAECF67-7832-438E-AFAE-A94A4A6E37A6";
    public const string BrandName = "ODIS";

    /// <summary>
    /// Filled by the static constructor; each registration method indexes it by its own GUID, and a
    /// missing key throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames = null;

    #endregion // Fields

    #region Properties

    public Guid Id
    {
        get
        {
            return new Guid("{304311C2-156B-4A93-8D37-022EF2023644}");
        }
    }

    public string Name
    {
        get
        {
            return BrandName;
        }
    }

    public string Vendor
    {
        get
        {
            return "Macroscop";
        }
    }

    #endregion // Properties

    /// <summary>
    /// The descriptor covers the single TCP port 5000, start and end both 5000, as a control port.
    /// Add throws on a repeated GUID, and the loop registers every key, so a model added to the
    /// dictionary reaches DeviceTypeRegistry with no further code.
    /// </summary>
    static MacroscopPlugin32()
    {
        PtzPortDescriptor = new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(5000, 5000, "PtzPortName", "PtzPortComment", Gardalor.IpDevices.NetworkPorts.NetworkPortType.Control, System.Net.Sockets.ProtocolType.Tcp);

        ModelNames = new Dictionary<Guid, string>();

        ModelNames.Add(new Guid(PtzModelGuid), "OD-PTZIP717HD18X");
        ModelNames.Add(new Guid(BulletModelGuid), "OD-BIPxxxx, OD-WIPxxxx, OD-DIPxxxx");
        ModelNames.Add(new Guid(WdrModelGuid), "OD-(D,W)IP1xHDV-WDR");

        foreach (var item in ModelNames.Keys)
        {
            DeviceTypeRegistry.
                RegisterModel
                (item, ModelNames[item]);
        }
    }

    #region Methods

    public void Initialize(Gardalor.IPluginHost host)
    {
        // Set before any registration runs, so logging from registration and from services created
        // later goes through the host's log manager.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterBulletModel(host);

        RegisterWdrModel(host);

        RegisterPtzModel(host);
    }

    /// <summary>
    /// No ExternalNetworkPortDescriptors list is assigned here, so the record keeps whatever the
    /// DevType_RegInfo constructor sets. The capabilities add MultiStream, digital inputs and
    /// outputs and Ptz, and leave out MotionDetection and OutputSound.
    /// </summary>
    void RegisterWdrModel(Gardalor.IPluginHost host)
    {
        var regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(WdrModelGuid),
        };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];

        regInfo.DevTypeBrandName = BrandName;

        regInfo.Capabilities =
          Gardalor.IpDevices.Registration.DevType_Capabilities.HttpAddressable |
          Gardalor.IpDevices.Registration.DevType_Capabilities.LocalChannelNumbersQueryable |
          Gardalor.IpDevices.Registration.DevType_Capabilities.MultiStream |
          Gardalor.IpDevices.Registration.DevType_Capabilities.DigitalInputs | Gardalor.IpDevices.Registration.DevType_Capabilities.DigitalOutputs |
          Gardalor.IpDevices.Registration.DevType_Capabilities.Ptz;

        // IO is always mapped to InputAlarmSubStream together with the two primary types. One
        // substream set gives three assignments and exactly two sets give five, because the
        // secondary types are added; any other count gives only the three.
        regInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
        {
            var service = new CameraService(conParam, subParams);
            service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(CameraStreaming.InputAlarmSubStream);
            service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(OdisWdrStreamProvider);
            service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimaryStream] = typeof(OdisWdrStreamProvider);
            if (subParams.Length == 2)
            {
                service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Secondary] = typeof(OdisWdrStreamProvider);
                service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.SecondaryStream] = typeof(OdisWdrStreamProvider);
            }
            return service;
        };
        host.RegisterDevType(regInfo);

        // This record declares H264 over RTSP. The nested Capabilities initializer sets members on
        // the object the constructor made, so that object must exist. Each parameter array holds
        // two default entries, and the stream mask includes IO to match the IO mapping in
        // GetCameraService.
        Gardalor.IpDevices.Registration.MediaStream_RegInfo msRegInfoMpeg = new Gardalor.IpDevices.Registration.MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(WdrModelGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.RTSP,
            Capabilities =
            {
                SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.PrimaryStream | Gardalor.IpDevices.ChannelStreamTypes.Secondary | Gardalor.IpDevices.ChannelStreamTypes.SecondaryStream) | Gardalor.IpDevices.ChannelStreamTypes.IO,
                SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2],
                SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2]
            },
        };
        host.RegisterMediaStreamInfo(msRegInfoMpeg);
        // This record has the same stream mask and parameter arrays as the H264 one, so the WDR
        // type is offered as both H264 and MJPEG over RTSP.
        Gardalor.IpDevices.Registration.MediaStream_RegInfo msRegInfoMjpeg = new Gardalor.IpDevices.Registration.MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(WdrModelGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.RTSP,
            Capabilities =
            {
                SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.PrimaryStream | Gardalor.IpDevices.ChannelStreamTypes.Secondary | Gardalor.IpDevices.ChannelStreamTypes.SecondaryStream) | Gardalor.IpDevices.ChannelStreamTypes.IO,
                SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2],
                SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2]
            },
        };
        host.RegisterMediaStreamInfo(msRegInfoMjpeg);
    }

    void RegisterPtzModel(Gardalor.IPluginHost host)
    {
        var regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(PtzModelGuid),
        };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];

        regInfo.DevTypeBrandName = BrandName;

        // The default port and the shared port-5000 control descriptor are both listed, so this
        // type exposes two external ports.
        regInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>()
          { NetworkPortCatalog.DefaultPortDescriptor, PtzPortDescriptor};

        regInfo.Capabilities =
          Gardalor.IpDevices.Registration.DevType_Capabilities.HttpAddressable |
              Gardalor.IpDevices.Registration.DevType_Capabilities.MotionDetection |
              Gardalor.IpDevices.Registration.DevType_Capabilities.LocalChannelNumbersQueryable |
              Gardalor.IpDevices.Registration.DevType_Capabilities.OutputSound;

        // Adding Ptz with |= on top of the four flags gives the same value as listing it in the
        // first expression.
        regInfo.Capabilities |=
            Gardalor.IpDevices.Registration.DevType_Capabilities.Ptz;

        // The mapping rule matches the bullet model: the two primary types are always mapped, and
        // the secondary types only when exactly two substream sets arrive.
        regInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
        {
            var service = new CameraService(conParam, subParams);
            service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(OdisStreamProvider);
            service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimaryStream] = typeof(OdisStreamProvider);
            if (subParams.Length == 2)
            {
                service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Secondary] = typeof(OdisStreamProvider);
                service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.SecondaryStream] = typeof(OdisStreamProvider);
            }
            return service;
        };

        host.RegisterDevType(regInfo);

        // Only H264 is registered for this model, and the mask has no IO bit, matching a factory
        // that maps no IO provider.
        Gardalor.IpDevices.Registration.MediaStream_RegInfo msRegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(PtzModelGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.RTSP,
            Capabilities =
            {
                SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.PrimaryStream | Gardalor.IpDevices.ChannelStreamTypes.Secondary | Gardalor.IpDevices.ChannelStreamTypes.SecondaryStream),
                SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2],
                SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2]
            },
        };
        host.RegisterMediaStreamInfo(msRegInfo);
    }

    void RegisterBulletModel(Gardalor.IPluginHost host)
    {
        var regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(BulletModelGuid),
        };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];

        regInfo.DevTypeBrandName = BrandName;

        regInfo.Capabilities =
            Gardalor.IpDevices.Registration.DevType_Capabilities.HttpAddressable |
            Gardalor.IpDevices.Registration.DevType_Capabilities.MotionDetection |
            Gardalor.IpDevices.Registration.DevType_Capabilities.LocalChannelNumbersQueryable |
            Gardalor.IpDevices.Registration.DevType_Capabilities.OutputSound;

        regInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>()
          { NetworkPortCatalog.DefaultPortDescriptor};

        // One substream set gives Primary and PrimaryStream; exactly two sets also give Secondary
        // and SecondaryStream. subParams is read without a null check, so a null array throws
        // NullReferenceException.
        regInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
        {
            var service = new CameraService(conParam, subParams);
            service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(OdisStreamProvider);
            service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimaryStream] = typeof(OdisStreamProvider);
            if (subParams.Length == 2)
            {
                service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Secondary] = typeof(OdisStreamProvider);
                service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.SecondaryStream] = typeof(OdisStreamProvider);
            }
            return service;
        };

        host.RegisterDevType(regInfo);

        // Unlike the WDR and PTZ records, this one sets no parameter arrays, so
        // SupportedExtraParameters and SupportedDeviceParameters keep their constructor values.
        Gardalor.IpDevices.Registration.MediaStream_RegInfo msRegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(BulletModelGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.RTSP,
            Capabilities = { SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.PrimaryStream | Gardalor.IpDevices.ChannelStreamTypes.Secondary | Gardalor.IpDevices.ChannelStreamTypes.SecondaryStream) },
        };
        host.RegisterMediaStreamInfo(msRegInfo);
    }
    #endregion // Methods
}
