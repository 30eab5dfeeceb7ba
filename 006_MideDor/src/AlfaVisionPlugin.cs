/*
 * Registers four AlfaVision camera device types with the plugin host, each under its own GUID and
 * model name. The static constructor fills the GUID-to-name table and registers each model with
 * DeviceTypeRegistry before any instance member runs, so the Register methods can look names up in
 * it. Initialize calls one Register method per model. Each Register method either builds a
 * DevType_RegInfo whose GetCameraService factory maps channel stream types to stream provider
 * types, and then describes the formats and connections the model supports, or hands the work to
 * AkTechnologyPlugin.CreateDevTypeRegInfo.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Arecont_DetectionSubStream = CameraStreaming.ArecontAlarmSubStream;
using KENO_KN_BE_CE_DExxxxxx_AlarmSubStream = CameraStreaming.InputAlarmSubStream;
using DefaultVideoStream = RtspStreamProviderPrimary;
// The out Plugin.cs's two Arecont streams are the older versions of these built ones (the same ETag/JPEG parts, the same
// RTSP path and port hooks), as its ArecontPlugin is the built ArecontVisionPlugin's.
using ArecontVideoStream = ArecontJpegStream;
using RtspVideoStream = ArecontRtspStream;

public class AlfaVisionPlugin : IPlugin
{
    #region fields
    /// <summary>
    /// Matches the brand name in any letter case; only the 2015 model's discovery kit uses it to
    /// accept a found device. BrandName is a const, so reading it here, above its declaration, is
    /// fine.
    /// </summary>
    private static readonly Regex BrandRegex = new Regex(BrandName, RegexOptions.IgnoreCase);
    /// <summary>
    /// Only Register2015 adds this descriptor and the detection descriptor below to its port list;
    /// the other models list just the catalog default.
    /// </summary>
    private static readonly ExternalNetworkPortDescriptor WapaAuthPortDescriptor = new ExternalNetworkPortDescriptor(5050, 5050, "WapaAuthPortName", "WapaAuthPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);
    private static readonly ExternalNetworkPortDescriptor DetectionPortDescriptor = new ExternalNetworkPortDescriptor(5052, 5052, "DetectionPortName", "DetectionPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);
    /// <summary>
    /// These strings are parsed with new Guid wherever they are used, and the parsed values are the
    /// keys of ModelNames, so each Register method's lookup finds the entry added in the static
    /// constructor.
    /// </summary>
    private const string Model2014Guid = "C9571AD3-8930-4C47-BD5B-923DF943FF2C";
    private const string Model2015Guid = "C324058A-3410-4F52-ACA0-74E1371F5B78";
    private const string StdEcoGuid = "3973F786-A514-42B5-8F7C-8DB3378CB299";
    private const string ProGuid = "01811AB9-127B-4032-A03A-ABA087C82CF0";
    private const string BrandName = "AlfaVision";
    /// <summary>
    /// Filled once in the static constructor; every Register method indexes it directly, so a GUID
    /// without an entry would throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<Guid, string> ModelNames;
    #endregion //fields

    /// <summary>
    /// Every stream slot uses OptimusRtspStreamProvider. The extra slots are filled only for
    /// exactly two sub-stream parameters: with one, only Primary and PrimarySecondary are set; with
    /// two, ExtraStream and ExtraArchiveStream are added; any other count gets only the primary
    /// pair.
    /// </summary>
    private void RegisterPro(IPluginHost b)
    {
        DevType_RegInfo c = new DevType_RegInfo();
        c.DeviceTypeGuid = new Guid(ProGuid);
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid];
        c.DevTypeBrandName = BrandName;
        c.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.WebCredentialsSupported | DevType_Capabilities.Substreams;
        c.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        c.GetCameraService = (conParam, subParams) =>
        {
            var camera = new CameraService(conParam, subParams);
            camera.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(OptimusRtspStreamProvider);
            camera.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(OptimusRtspStreamProvider);
            if (subParams.Length == 2)
            {
                camera.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(OptimusRtspStreamProvider);
                camera.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(OptimusRtspStreamProvider);
            }
            return camera;
        };
        b.RegisterDevType(c);

        // A single call declares both H.264 and H.265 over RTSP with the same four stream types
        // that the factory can fill.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(b, new Guid(ProGuid), new VideoStreamFormats[] { VideoStreamFormats.H264, VideoStreamFormats.H265 }, NetworkConnectionTypes.RTSP, new MediaStream_Capabilities() { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream });
    }

    /// <summary>
    /// The only model registered through AkTechnologyPlugin's helper, which receives the host,
    /// GUID, brand and model name taken from the table.
    /// </summary>
    private static void RegisterStdEco(IPluginHost b)
    {
        Guid modelGuid = new Guid(StdEcoGuid);
        string modelName = ModelNames[modelGuid];
        AkTechnologyPlugin.CreateDevTypeRegInfo(b, modelGuid, BrandName, modelName, false);
    }

    /// <summary>
    /// The only model given a discovery kit: a device found by DefaultDeviceFinder is accepted when
    /// BrandRegex matches, and the kit is handed the given NetworkCredential.
    /// </summary>
    private static void Register2015(IPluginHost b)
    {
        DevType_RegInfo c = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(Model2015Guid),
            GetDiscoveryKit = () => new SingleFinderDiscoveryKit(new DefaultDeviceFinder(), new RegexVerificator(BrandRegex), new NetworkCredential("admin", ""))
        };
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid];
        c.DevTypeBrandName = BrandName;
        c.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.Substreams | DevType_Capabilities.None;
        // Three descriptors: the catalog default plus the two fixed TCP ports declared above.
        c.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor, WapaAuthPortDescriptor, DetectionPortDescriptor };
        c.GetCameraService = (conParam, subParams) =>
        {
            var camera = new CameraService(conParam, subParams);
            // Provider types here do not depend on the sub-stream format: motion detection always
            // uses the input alarm sub-stream, and Primary, plus ExtraStream when there are two
            // sub-streams, uses DefaultVideoStream.
            camera.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(KENO_KN_BE_CE_DExxxxxx_AlarmSubStream);
            camera.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(DefaultVideoStream);
            if (subParams.Length == 2)
            {
                camera.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(DefaultVideoStream);
            }
            return camera;
        };
        b.RegisterDevType(c);

        // JPEG over HTTP and, below, H.264 over RTSP are each registered for the same three stream
        // types the factory can fill.
        MediaStream_RegInfo jpeg = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(Model2015Guid), StreamFormat = VideoStreamFormats.Jpeg, ConnectionType = NetworkConnectionTypes.Http };
        jpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        b.RegisterMediaStreamInfo(jpeg);

        MediaStream_RegInfo alarm = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(Model2015Guid), StreamFormat = VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.RTSP };
        alarm.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        b.RegisterMediaStreamInfo(alarm);
    }

    /// <summary>
    /// Unlike the other models, this factory picks a provider from each sub-stream's format. For
    /// example, subParams[0] as Jpeg sets Primary to ArecontJpegStream, and as H264 sets Primary
    /// and PrimarySecondary to ArecontRtspStream; any other format leaves Primary unset. It reads
    /// subParams[0] without a length check, so an empty array throws IndexOutOfRangeException.
    /// </summary>
    private void Register2014(IPluginHost b)
    {
        DevType_RegInfo c = new DevType_RegInfo();
        c.DeviceTypeGuid = new Guid(Model2014Guid);
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid];
        c.DevTypeBrandName = BrandName;
        c.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.Substreams | DevType_Capabilities.WebCredentialsSupported;
        c.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        c.GetCameraService = (conParam, subParams) =>
        {
            var camera = new CameraService(conParam, subParams);
            camera.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(Arecont_DetectionSubStream);
            if (subParams[0].StreamFormat == VideoStreamFormats.Jpeg)
            {
                camera.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(ArecontVideoStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                camera.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspVideoStream);
                camera.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(RtspVideoStream);
            }
            // The second sub-stream follows the same rule for ExtraStream and ExtraArchiveStream,
            // and only when exactly two parameters are passed.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.Jpeg)
                {
                    camera.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(ArecontVideoStream);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    camera.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspVideoStream);
                    camera.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspVideoStream);
                }
            }
            return camera;
        };
        b.RegisterDevType(c);

        MediaStream_RegInfo jpeg = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(Model2014Guid), StreamFormat = VideoStreamFormats.Jpeg, ConnectionType = NetworkConnectionTypes.Http };
        jpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        // Two identical entries, each Iris combined with Exposure; only the 2014 model declares
        // extra parameters.
        jpeg.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.Iris | DeviceParameters.Exposure, DeviceParameters.Iris | DeviceParameters.Exposure };
        b.RegisterMediaStreamInfo(jpeg);

        MediaStream_RegInfo alarm = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(Model2014Guid), StreamFormat = VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.RTSP };
        // The H.264 entry adds PrimarySecondary and ExtraArchiveStream, matching the slots the
        // factory's H264 branches fill.
        alarm.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        alarm.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.Iris | DeviceParameters.Exposure, DeviceParameters.Iris | DeviceParameters.Exposure };
        b.RegisterMediaStreamInfo(alarm);
    }

    /// <summary>
    /// Runs once, before the first instance or static member is used. Dictionary.Add throws on a
    /// repeated key, so the four GUID constants must stay distinct; each entry is then registered
    /// as a model with DeviceTypeRegistry.
    /// </summary>
    static AlfaVisionPlugin()
    {
        {
            ModelNames = new Dictionary<Guid, string>();
            ModelNames.Add(new Guid(Model2014Guid), "AV-IPWxxx(2014)");
            ModelNames.Add(new Guid(Model2015Guid), "AV-IPWxxx(2015)");
            ModelNames.Add(new Guid(StdEcoGuid), "STD, ECO");
            ModelNames.Add(new Guid(ProGuid), "PRO");
            foreach (Guid g in ModelNames.Keys)
            {
                DeviceTypeRegistry.RegisterModel(g, ModelNames[g]);
            }
        }
    }

    #region Implementation of IPlugin
    /// <summary>
    /// Returns a newly parsed Guid on each call, always with the same value.
    /// </summary>
    public Guid Id { get { return new Guid("7A7135B4-8C87-4192-A96C-EC86CB05F144"); } }
    public string Name { get { return BrandName; } }
    public string Description { get { return string.Empty; } }
    /// <summary>
    /// Each call registers one device type and then its media stream information; the four models
    /// are registered one after another in this order.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        Register2014(host);
        Register2015(host);
        RegisterStdEco(host);
        RegisterPro(host);
    }
    #endregion
}
