/*
 * Registers two camera models of one brand with the plugin host. The static constructor builds the
 * brand regex, two extra TCP port descriptors and the GUID-to-model-name table, and registers each
 * model in DeviceTypeRegistry before any instance exists. Initialize then registers each model's
 * device type, followed by its per-format stream descriptions. Each device type carries a delegate
 * that turns connection and substream parameters into a CameraModel, whose SubStreamTypes map each
 * stream channel to a substream class. Only the second model also supplies a discovery kit.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.KENO.Models.KN_BE_CE_DExxxxxx.Alarm;
using MideDor.DevCon.Arecont.Detection;

public class AlfaVisionPlugin : IPlugin
{
    /// <summary>
    /// The Guid is parsed from the same literal on each get, so the value never changes and always
    /// identifies this plugin.
    /// </summary>
    public Guid Id
    {
        get { return new Guid("7A7135B4-8C87-4192-A96C-EC86CB05F144"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Category
    {
        get { return "LtvGorizont"; }
    }


    /// <summary>
    /// Case-insensitive pattern built from BrandName. The name has no regex metacharacters, so it
    /// matches the brand text literally anywhere in the input; for example "ALFAVISION-cam"
    /// matches. Only the second model's discovery verifier uses it.
    /// </summary>
    private static readonly Regex BrandRegex;
    /// <summary>
    /// TCP port 5050 descriptor. Like DetectionPort (5052), it is listed only for the second model,
    /// next to the common media port.
    /// </summary>
    private static readonly ExternalNetworkPortDescriptor WapaAuthPort;
    private static readonly ExternalNetworkPortDescriptor DetectionPort;

    public const string AlfaVisionType1Guid = "C9571AD3-8930-4C47-BD5B-923DF943FF2C";
    public const string AlfaVisionType2Guid = "C324058A-3410-4F52-ACA0-74E1371F5B78";
    public const string BrandName = "AlfaVision";

    /// <summary>
    /// Public, mutable GUID-to-model-name table. The null initializer runs first and the static
    /// constructor replaces it, so the table is filled before any Register method indexes it. A
    /// GUID missing from it would throw KeyNotFoundException there.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames = null;

    /// <summary>
    /// Runs once, before the first instance is created or any static member is used, so the regex,
    /// the ports and ModelNames are ready when Initialize runs.
    /// </summary>
    static AlfaVisionPlugin()
    {
        BrandRegex = new Regex(BrandName, RegexOptions.IgnoreCase);

        WapaAuthPort =
            new ExternalNetworkPortDescriptor
                (5050, 5050, "WapaAuthPortName", "WapaAuthPortComment", NetworkPortType.TCP, ProtocolType.Tcp);
        DetectionPort =
            new ExternalNetworkPortDescriptor
                (5052, 5052, "DetectionPortName", "DetectionPortComment", NetworkPortType.TCP, ProtocolType.Tcp);

        ModelNames =
            new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(AlfaVisionType1Guid), "AV-IPWxxx(2014)");
        ModelNames.Add(new Guid(AlfaVisionType2Guid), "AV-IPWxxx(2015)");

        // Only the first model's GUID is also added to another plugin class's static ModelNames
        // table. Dictionary.Add throws ArgumentException if the key is already present, and an
        // exception here surfaces as TypeInitializationException for this class.
        ArecontPlugin.ModelNames.Add(new Guid(AlfaVisionType1Guid), "AV-IPWxxx(2014)");

        // Each entry added above is also registered globally by GUID and display name.
        foreach (Guid g in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(g, ModelNames[g]);
        }

    }

    /// <summary>
    /// Registers the first model, then the second; each helper registers its device type before its
    /// stream descriptions.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        RegisterType1Device(host);
        RegisterType2Device(host);
    }

    /// <summary>
    /// The first model declares motorized-lens support, exposes only the common media port and
    /// supplies no discovery kit.
    /// </summary>
    private void RegisterType1Device(IPluginHost b)
    {
        DevType_RegInfo devTypeRegInfo =
            new DevType_RegInfo
                {
                    DeviceTypeGuid = new Guid(AlfaVisionType1Guid),
                    DevTypeModelName = ModelNames[new Guid(AlfaVisionType1Guid)],
                    DevTypeBrandName = BrandName,
                    Capabilities = DevType_Capabilities.SupportsConfiguration |
                                   DevType_Capabilities.SupportsFactoryReset |
                                   DevType_Capabilities.SupportsFirmwareUpload |
                                   DevType_Capabilities.SupportsDewarpedView |
                                   DevType_Capabilities.SupportsMotorizedLens,
                    ExternalNetworkPortDescriptors =
                        new List<ExternalNetworkPortDescriptor> { CommonNetworkPorts.MediaPort },
                    GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
                                           {
                                               // The detection channel is mapped for every format.
                                               // The read of subParams[0] below requires at least
                                               // one element, so an empty array throws
                                               // IndexOutOfRangeException.
                                               var cs = new CameraModel(conParam, subParams);
                                               cs.SubStreamTypes[ChannelStreamTypes.EXTRA_DETECTION] = typeof (Arecont_DetectionSubStream);
                                               // The first substream's format picks the classes:
                                               // MJPEG fills only MAIN, H264 fills MAIN and EXTRA
                                               // with the same class, and any other format leaves
                                               // both unmapped.
                                               if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                                                   cs.SubStreamTypes[ChannelStreamTypes.MAIN] = typeof (ArecontFormatOneSubStream);
                                               else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
                                               {
                                                   cs.SubStreamTypes[ChannelStreamTypes.MAIN] = typeof(ArecontFormatThreeSubStream);
                                                   cs.SubStreamTypes[ChannelStreamTypes.EXTRA] = typeof(ArecontFormatThreeSubStream);
                                               }

                                               // The second substream is mapped only when there are
                                               // exactly two; with one or three the block is
                                               // skipped. For example, [H264, MJPEG] gives MAIN and
                                               // EXTRA the format-three class, EXTRA2 the
                                               // format-one class, plus EXTRA_DETECTION.
                                               if (subParams.Length == 2)//2 - substreamsCount
                                               {
                                                   if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                                                       cs.SubStreamTypes[ChannelStreamTypes.EXTRA2] = typeof (ArecontFormatOneSubStream);
                                                   else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                                                   {
                                                       cs.SubStreamTypes[ChannelStreamTypes.EXTRA2] = typeof (ArecontFormatThreeSubStream);
                                                       cs.SubStreamTypes[ChannelStreamTypes.SECOND_EXTRA] = typeof(ArecontFormatThreeSubStream);
                                                   }
                                               }
                                               return cs;
                                           },
                };
        b.RegisterDevType(devTypeRegInfo);
        // MJPEG over TCP advertises MAIN, EXTRA2 and the detection channel, which are the channels
        // the delegate can fill for an MJPEG substream. The nested Capabilities = { ... }
        // initializer sets properties on the object MediaStream_RegInfo already holds rather than
        // creating a new one, so that object must exist after construction.
        MediaStream_RegInfo mjpegStream =
            new MediaStream_RegInfo()
                {
                    DeviceTypeGuid = new Guid(AlfaVisionType1Guid),
                    StreamFormat = VideoStreamFormats.MJPEG,
                    ConnectionType = NetworkConnectionTypes.TCP,
                    Capabilities =
                        {
                            SupportedStreamTypes = ChannelStreamTypes.MAIN | ChannelStreamTypes.EXTRA2 |
                                                   ChannelStreamTypes.EXTRA_DETECTION,
                            SupportedExtraParameters = new[]
                                                           {
                                                               DeviceParameters.Focus | DeviceParameters.Zoom,
                                                               DeviceParameters.Focus | DeviceParameters.Zoom
                                                           }
                        }
                };
        b.RegisterMediaStreamInfo(mjpegStream);

        // H264 over UDP adds EXTRA and SECOND_EXTRA, matching the delegate's H264 branches that
        // fill two channels per substream. Both SupportedExtraParameters entries carry Focus and
        // Zoom, in line with SupportsMotorizedLens.
        MediaStream_RegInfo h264Stream =
            new MediaStream_RegInfo()
                {
                    DeviceTypeGuid = new Guid(AlfaVisionType1Guid),
                    StreamFormat = VideoStreamFormats.H264,
                    ConnectionType = NetworkConnectionTypes.UDP,
                    Capabilities =
                        {
                            SupportedStreamTypes = ChannelStreamTypes.MAIN | ChannelStreamTypes.EXTRA |
                                                   ChannelStreamTypes.EXTRA2 | ChannelStreamTypes.SECOND_EXTRA |
                                                   ChannelStreamTypes.EXTRA_DETECTION,
                            SupportedExtraParameters = new[]
                                                           {
                                                               DeviceParameters.Focus | DeviceParameters.Zoom,
                                                               DeviceParameters.Focus | DeviceParameters.Zoom
                                                           }
                        }
                };
        b.RegisterMediaStreamInfo(h264Stream);
    }

    /// <summary>
    /// The second model has no motorized lens, adds the auth and detection ports, supplies a
    /// discovery kit, and its stream descriptions carry no extra parameters.
    /// </summary>
    private static void RegisterType2Device(IPluginHost b)
    {
        DevType_RegInfo devTypeRegInfo =
            new DevType_RegInfo
                {
                    DeviceTypeGuid = new Guid(AlfaVisionType2Guid),
                    DevTypeModelName = ModelNames[new Guid(AlfaVisionType2Guid)],
                    DevTypeBrandName = BrandName,
                    Capabilities = DevType_Capabilities.SupportsConfiguration |
                                   DevType_Capabilities.SupportsFactoryReset |
                                   DevType_Capabilities.SupportsFirmwareUpload |
                                   DevType_Capabilities.SupportsDewarpedView,
                    ExternalNetworkPortDescriptors =
                        new List<ExternalNetworkPortDescriptor>
                            {
                                CommonNetworkPorts.MediaPort,
                                WapaAuthPort,
                                DetectionPort
                            },
                    GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
                                           {
                                               // Detection and MAIN are mapped unconditionally, and
                                               // MAIN uses one class for any format. Because no
                                               // element is indexed, an empty subParams array
                                               // causes no index error here.
                                               var cs = new CameraModel(conParam, subParams);
                                               cs.SubStreamTypes[ChannelStreamTypes.EXTRA_DETECTION] = typeof (KENO_KN_BE_CE_DExxxxxx_AlarmSubStream);
                                               cs.SubStreamTypes[ChannelStreamTypes.MAIN] = typeof (AlfaVisionSubStream);
                                               // The second substream goes to EXTRA2 only when
                                               // there are exactly two; EXTRA and SECOND_EXTRA are
                                               // never mapped for this model.
                                               if (subParams.Length == 2)//2 - substreamsCount
                                                   cs.SubStreamTypes[ChannelStreamTypes.EXTRA2] = typeof (AlfaVisionSubStream);
                                               return cs;
                                           },
                    GetDiscoveryKit =
                        delegate
                            {
                                // Discovery combines a device finder, a verifier that accepts
                                // devices whose text matches BrandRegex, and credentials with the
                                // user name admin.
                                return new DeviceDiscoveryKit
                                           (new DeviceFinder(), new RegexVerificator(BrandRegex),
                                            new NetworkCredential("admin",
                                                                  ""));
                            }
                };
        b.RegisterDevType(devTypeRegInfo);

        // Both formats list the same three channels, matching the delegate's format-independent
        // mapping; MJPEG uses TCP and H264 uses UDP.
        MediaStream_RegInfo mjpegStream =
            new MediaStream_RegInfo()
                {
                    DeviceTypeGuid = new Guid(AlfaVisionType2Guid),
                    StreamFormat = VideoStreamFormats.MJPEG,
                    ConnectionType = NetworkConnectionTypes.TCP,
                    Capabilities =
                        {
                            SupportedStreamTypes = ChannelStreamTypes.MAIN | ChannelStreamTypes.EXTRA2 |
                                                   ChannelStreamTypes.EXTRA_DETECTION
                        }
                };
        b.RegisterMediaStreamInfo(mjpegStream);

        // Registered last. It has the same channel set as the MJPEG entry and differs only in
        // format and UDP transport.
        MediaStream_RegInfo h264Stream =
            new MediaStream_RegInfo()
                {
                    DeviceTypeGuid = new Guid(AlfaVisionType2Guid),
                    StreamFormat = VideoStreamFormats.H264,
                    ConnectionType = NetworkConnectionTypes.UDP,
                    Capabilities =
                        {
                            SupportedStreamTypes = ChannelStreamTypes.MAIN | ChannelStreamTypes.EXTRA2 |
                                                   ChannelStreamTypes.EXTRA_DETECTION
                        }
                };
        b.RegisterMediaStreamInfo(h264Stream);
    }
}
