/*
 * Registers one camera device type with the plugin host and maps its stream formats to the stream
 * classes in this document. The static constructor fills ModelNames and registers each entry with
 * DeviceTypeRegistry before any member of the type is used. Initialize installs the host's camera
 * log manager and then calls InitPlugin, which registers the device type with discovery and a
 * camera-service factory. InitPlugin then registers one MediaStream_RegInfo each for MJPEG, MPEG-4
 * and H.264 under the same device GUID. Each service gets a PtzController6 as its
 * ArchiveSourceProvider.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;

using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;

public class PluginManager : IPlugin
{
    public const string DeviceTypeGuidText = "835AF6F9-4283-45ba-A024-C74C4376B822";
    public const string modelName = "JVC";

    /// <summary>
    /// Holds one entry keyed by DeviceTypeGuidText; InitPlugin looks up the model name with that
    /// same key, so removing the entry would make that lookup throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    static PluginManager()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DeviceTypeGuidText), "VN-(Cxxx, Xxxx, Vxxx, Hxxx)");

        foreach (var guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }

    public Guid Id
    {
        // A new Guid is parsed on every get, but it always has the same value.
        get { return new Guid("FE2BFFAA-B121-46e1-8B2B-33D54587135A"); }
    }

    public string Name
    {
        get { return modelName; }
    }

    public string VendorName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // The log manager is set before InitPlugin so that registration code already has logging.
        LogFacade.LogManager = host.GetCamerasLogManager();
        InitPlugin(host);
    }

    private void InitPlugin(IPluginHost pluginHost)
    {
        var devType_RegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText)
        };
        // Each call builds a new OnvifDiscoveryKit that matches modelName without regard to case.
        devType_RegInfo.GetDiscoveryKit = () =>
            new OnvifDiscoveryKit(new Regex(modelName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);

        devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
        devType_RegInfo.DevTypeBrandName = modelName;
        devType_RegInfo.Capabilities = DevType_Capabilities.IsDiscoverable |
            DevType_Capabilities.HasOwnSettingPage |
            DevType_Capabilities.SupportHighConTimeout;
        devType_RegInfo.DeviceAlternativeGuids = new[] { new Guid("3FB2E7B9-66D0-48C9-A70C-ACD4A58FBA13") };

        // Runs per camera: subParams[0] picks the SubjectAnalysis class and, only when exactly two
        // entries are given, subParams[1] picks the UniAnalysis class. Formats other than the
        // three listed leave that slot unset, and an empty array throws IndexOutOfRangeException
        // at subParams[0].
        devType_RegInfo.GetCameraService = (conParam, subParams) =>
        {
            var ptzService = new CameraService(conParam, subParams);

            // The same address, login and password that open the streams are given to the
            // PtzController6.
            ptzService.ArchiveSourceProvider = new PtzController6(conParam.Address, conParam.Login, conParam.Password);

            if (subParams[0].StreamFormat == VideoStreamFormats.JpegMjpeg)
            {
                ptzService.StreamClasses[ChannelStreamTypes.SubjectAnalysis] = typeof(JpegStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.Mpeg4)
            {
                ptzService.StreamClasses[ChannelStreamTypes.SubjectAnalysis] = typeof(Mpeg4Stream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                ptzService.StreamClasses[ChannelStreamTypes.SubjectAnalysis] = typeof(H264Stream3);
            }

            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.JpegMjpeg)
                {
                    ptzService.StreamClasses[ChannelStreamTypes.UniAnalysis] = typeof(JpegStream);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    ptzService.StreamClasses[ChannelStreamTypes.UniAnalysis] = typeof(H264Stream3);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.Mpeg4)
                {
                    ptzService.StreamClasses[ChannelStreamTypes.UniAnalysis] = typeof(Mpeg4Stream);
                }
            }

            return ptzService;
        };

        pluginHost.RegisterDevType(devType_RegInfo);

        // The nested "Capabilities = { ... }" form sets properties on the object the constructor
        // already made rather than creating a new one, so Capabilities must be non-null after
        // construction.
        var mjpegRegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText),
            StreamFormat = VideoStreamFormats.JpegMjpeg,
            ConnectionType = NetworkConnectionTypes.ConnectionParameter,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.SubjectAnalysis | ChannelStreamTypes.UniAnalysis,
                SupportedExtraParameters =
                    new[]
                    {
                        DeviceParameters.FrameRate,
                        DeviceParameters.FrameRate
                    },
                SupportedDeviceParameters = new DeviceParameters[2]
            }
        };

        pluginHost.RegisterMediaStreamInfo(mjpegRegInfo);

        // MPEG-4 and H.264 register two default extra parameters where MJPEG lists FrameRate.
        var mp4RegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText),
            StreamFormat = VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.ConnectionParameter,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.SubjectAnalysis | ChannelStreamTypes.UniAnalysis,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2]
            }
        };

        pluginHost.RegisterMediaStreamInfo(mp4RegInfo);

        var h264RegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.ConnectionParameter,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.SubjectAnalysis | ChannelStreamTypes.UniAnalysis,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2]
            }
        };

        pluginHost.RegisterMediaStreamInfo(h264RegInfo);
    }
}
