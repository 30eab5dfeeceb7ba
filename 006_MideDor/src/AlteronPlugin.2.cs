/*
 * Registers three camera models of one brand with the plugin host. The static constructor fills
 * the GUID-to-name table and registers each model in DeviceTypeRegistry. Initialize first installs
 * the host's camera log manager into LogFacade, then registers each model's device type and its
 * per-format stream descriptions. Each device type carries a delegate that builds a CameraModel
 * and maps stream channels to a model-specific substream class, depending on how many substreams
 * are configured. Every stream description uses UDP, and each model declares only the common media
 * port.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Alteron.Models.TypeTwo.Detection;

public class AlteronPlugin : IPlugin
{
    /// <summary>
    /// The Guid is parsed from the same literal on each get, so this plugin's identity is constant.
    /// </summary>
    public Guid Id
    {
        get { return new Guid("D7B0820D-A590-4D6A-889F-553CEF5642F8"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Category
    {
        get { return "LtvGorizont"; }
    }


    public const string AlteronType1Guid = "4031AA1C-A23D-4661-97E2-CCE18FD4CE85";
    public const string AlteronType2Guid = "943D9B8D-8788-4863-8A1C-AD9F4B3F1650";
    public const string AlteronType3Guid = "823A6734-826F-4C4A-947C-B720137A9830";
    public const string BrandName = "Alteron";

    /// <summary>
    /// Public, mutable GUID-to-name table. The null initializer is replaced in the static
    /// constructor before any Register method indexes it; an absent key there would throw
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames = null;

    /// <summary>
    /// Runs before any member of the class is used, so the Register methods can index ModelNames.
    /// Each of the three models is also registered globally by GUID and display name.
    /// </summary>
    static AlteronPlugin()
    {
        ModelNames =
            new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(AlteronType1Guid), "Type 1");
        ModelNames.Add(new Guid(AlteronType2Guid), "Type 2");
        ModelNames.Add(new Guid(AlteronType3Guid), "Type 3");

        foreach (Guid g in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(g, ModelNames[g]);
        }

    }

    public void Initialize(IPluginHost host)
    {
        // This is set before any registration, so LogFacade already routes through the host's
        // camera log manager when later code logs. It is static state, and any later assignment
        // replaces it.
        LogFacade.LogManager = host.GetCamerasLogManager();

        // Models are registered in numeric order, and each helper registers its device type before
        // its stream descriptions.
        RegisterType1Device(host);
        RegisterType2Device(host);
        RegisterType3Device(host);
    }

    /// <summary>
    /// The first model uses one substream class for every channel. MAIN and EXTRA are always
    /// mapped; EXTRA2 and SECOND_EXTRA are mapped only when exactly two substreams are given.
    /// </summary>
    public void RegisterType1Device(IPluginHost b)
    {
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(AlteronType1Guid),
            DevTypeModelName = ModelNames[new Guid(AlteronType1Guid)],
            DevTypeBrandName = BrandName,
            Capabilities = DevType_Capabilities.SupportsConfiguration |
                           DevType_Capabilities.SupportsFactoryReset |
                           DevType_Capabilities.SupportsFirmwareUpload,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                                                 {
                                                     CommonNetworkPorts.MediaPort
                                                 },
            GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
                                   {
                                       var cs = new CameraModel(conParam, subParams);
                                       cs.SubStreamTypes[ChannelStreamTypes.MAIN] = typeof (AlteronType1SubStream);
                                       cs.SubStreamTypes[ChannelStreamTypes.EXTRA] = typeof (AlteronType1SubStream);
                                       // A length of 1 or 3 skips this block. With two substreams
                                       // all four channels point at the same class, whatever the
                                       // formats.
                                       if (subParams.Length == 2)//2 - substreamsCount
                                       {
                                           cs.SubStreamTypes[ChannelStreamTypes.EXTRA2] = typeof (AlteronType1SubStream);
                                           cs.SubStreamTypes[ChannelStreamTypes.SECOND_EXTRA] = typeof (AlteronType1SubStream);
                                       }
                                       return cs;
                                   },
        };
        b.RegisterDevType(devTypeRegInfo);

        MediaStream_RegInfo mjpegStream = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(AlteronType1Guid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.UDP
        };
        // Capabilities is set after construction, on the object the stream info already holds.
        // MJPEG lists only the second-substream channels EXTRA2 and SECOND_EXTRA, so for MAIN and
        // EXTRA only the H264 entry lists support.
        mjpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.EXTRA2 | ChannelStreamTypes.SECOND_EXTRA;
        b.RegisterMediaStreamInfo(mjpegStream);

        MediaStream_RegInfo h264Stream = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(AlteronType1Guid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.UDP
        };
        // H264 covers all four channels the delegate can map for this model.
        h264Stream.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.MAIN | ChannelStreamTypes.EXTRA | ChannelStreamTypes.EXTRA2 |
            ChannelStreamTypes.SECOND_EXTRA;
        b.RegisterMediaStreamInfo(h264Stream);
    }

    /// <summary>
    /// The second model always maps MAIN and the detection channel, and never maps EXTRA or
    /// SECOND_EXTRA.
    /// </summary>
    public void RegisterType2Device(IPluginHost b)
    {
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(AlteronType2Guid),
            DevTypeModelName = ModelNames[new Guid(AlteronType2Guid)],
            DevTypeBrandName = BrandName,
            Capabilities = DevType_Capabilities.SupportsConfiguration |
                           DevType_Capabilities.SupportsFactoryReset |
                           DevType_Capabilities.SupportsFirmwareUpload,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                                                 {
                                                     CommonNetworkPorts.MediaPort
                                                 },
            GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
                                   {
                                       CameraModel cs =
                                           new CameraModel(conParam, subParams);
                                       cs.SubStreamTypes[ChannelStreamTypes.MAIN] =
                                           typeof (AlteronType2SubStream);
                                       // Detection has its own class and is mapped even when only
                                       // one substream is given.
                                       cs.SubStreamTypes[ChannelStreamTypes.EXTRA_DETECTION] =
                                           typeof (AlteronTypeTwoDetectionSubStream);
                                       // Exactly two substreams add EXTRA2 with the main class.
                                       // The delegate reads subParams only for its length, so
                                       // stream format does not affect the mapping.
                                       if (subParams.Length == 2) //2 - substreamsCount
                                           cs.SubStreamTypes[ChannelStreamTypes.EXTRA2] =
                                               typeof (AlteronType2SubStream);
                                       return cs;
                                   },
        };
        b.RegisterDevType(devTypeRegInfo);

        MediaStream_RegInfo mjpegStream =
            new MediaStream_RegInfo()
                {
                    DeviceTypeGuid = new Guid(AlteronType2Guid),
                    StreamFormat = VideoStreamFormats.MJPEG,
                    ConnectionType = NetworkConnectionTypes.UDP
                };
        // MJPEG lists only EXTRA2 and detection, which leaves MAIN to the H264 entry below.
        mjpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.EXTRA2 | ChannelStreamTypes.EXTRA_DETECTION;
        b.RegisterMediaStreamInfo(mjpegStream);

        MediaStream_RegInfo h264Stream =
            new MediaStream_RegInfo()
                {
                    DeviceTypeGuid = new Guid(AlteronType2Guid),
                    StreamFormat = VideoStreamFormats.H264,
                    ConnectionType = NetworkConnectionTypes.UDP
                };
        h264Stream.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.MAIN | ChannelStreamTypes.EXTRA_DETECTION | ChannelStreamTypes.EXTRA2;
        b.RegisterMediaStreamInfo(h264Stream);
    }

    /// <summary>
    /// The third model has the same channel layout as the first, with its own substream class, but
    /// every format, MPEG4 included, lists all four channels.
    /// </summary>
    public void RegisterType3Device(IPluginHost b)
    {
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(AlteronType3Guid),
            DevTypeModelName = ModelNames[new Guid(AlteronType3Guid)],
            DevTypeBrandName = BrandName,
            Capabilities = DevType_Capabilities.SupportsConfiguration |
                           DevType_Capabilities.SupportsFactoryReset |
                           DevType_Capabilities.SupportsFirmwareUpload,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                                                 {
                                                     CommonNetworkPorts.MediaPort
                                                 },
            GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
                                   {
                                       var cs =new CameraModel(conParam, subParams);
                                       cs.SubStreamTypes[ChannelStreamTypes.MAIN] = typeof (AlteronType3SubStream);
                                       cs.SubStreamTypes[ChannelStreamTypes.EXTRA] = typeof (AlteronType3SubStream);
                                       // With exactly two substreams, EXTRA2 and SECOND_EXTRA join
                                       // MAIN and EXTRA.
                                       if (subParams.Length == 2)//2 - substreamsCount
                                       {
                                           cs.SubStreamTypes[ChannelStreamTypes.EXTRA2] = typeof (AlteronType3SubStream);
                                           cs.SubStreamTypes[ChannelStreamTypes.SECOND_EXTRA] = typeof (AlteronType3SubStream);
                                       }
                                       return cs;
                                   },
        };
        b.RegisterDevType(devTypeRegInfo);

        MediaStream_RegInfo mjpegStream =
            new MediaStream_RegInfo()
                {
                    DeviceTypeGuid = new Guid(AlteronType3Guid),
                    StreamFormat = VideoStreamFormats.MJPEG,
                    ConnectionType = NetworkConnectionTypes.UDP
                };
        // Unlike the first model, MJPEG here also covers MAIN and EXTRA.
        mjpegStream.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.MAIN | ChannelStreamTypes.EXTRA | ChannelStreamTypes.EXTRA2 |
            ChannelStreamTypes.SECOND_EXTRA;
        b.RegisterMediaStreamInfo(mjpegStream);

        MediaStream_RegInfo h264Stream =
            new MediaStream_RegInfo()
                {
                    DeviceTypeGuid = new Guid(AlteronType3Guid),
                    StreamFormat = VideoStreamFormats.H264,
                    ConnectionType = NetworkConnectionTypes.UDP
                };
        h264Stream.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.MAIN | ChannelStreamTypes.EXTRA | ChannelStreamTypes.EXTRA2 |
            ChannelStreamTypes.SECOND_EXTRA;
        b.RegisterMediaStreamInfo(h264Stream);

        // Only this model registers MPEG4; like the other entries it uses UDP.
        MediaStream_RegInfo mpeg4Stream =
            new MediaStream_RegInfo()
                {
                    DeviceTypeGuid = new Guid(AlteronType3Guid),
                    StreamFormat = VideoStreamFormats.MPEG4,
                    ConnectionType = NetworkConnectionTypes.UDP
                };
        mpeg4Stream.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.MAIN | ChannelStreamTypes.EXTRA | ChannelStreamTypes.EXTRA2 |
            ChannelStreamTypes.SECOND_EXTRA;
        b.RegisterMediaStreamInfo(mpeg4Stream);
    }
}
