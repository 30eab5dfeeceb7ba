/*
 * Registers six camera device types of one brand with the plugin host: five generations (the 3rd
 * and 4th share one type) and the SNC series. The static constructor fills ModelNames with a
 * display name per device-type Guid and passes each pair to DeviceTypeRegistry. Initialize then
 * calls one Register method per type, and each of those reads its model name back from that map.
 * Each Register method builds a DevType_RegInfo holding a discovery kit, capability flags and a
 * GetCameraService factory. That factory maps channel stream types to provider types according to
 * the sub-stream formats it is given. Each method then registers one MediaStream_RegInfo per video
 * format the type accepts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

using Basic.Device.Discovery.Verificators.RegularExpression;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
// Joined: the 1st generation's MJPEG stream is the 2nd's (the same "/mjpeg" and imagesize command), the
// 6th generation's "/image1|2" JPEG and H.264 streams the built JpegImageProvider and FilteredVideoProvider.
using Generation1MjpegStream = MjpegCameraStream5;
using JpegImageStream = JpegImageProvider;
using ImageStreamClient = FilteredVideoProvider;

public class MacroscopPlugin30 : IPlugin {

    /// <summary>
    /// Model pattern of the SNC series.
    /// </summary>
    private static readonly Regex SncModelRegex = new Regex(@"SNC", RegexOptions.IgnoreCase);

    #region Device type guids
    /// <summary>
    /// Each string is parsed with new Guid wherever it is used, so it must stay in a valid Guid
    /// format; Guid parsing ignores hex letter case, so the mixed casings below make no difference.
    /// </summary>
    public const string Generation1DeviceGuid = @"8105DE0F-FDFF-4925-B86A-DB1F13A2160A";
    public const string Generation2DeviceGuid = @"FCCA063C-E72E-415d-831B-84FDB0886FF1";
    public const string Generation34DeviceGuid = @"CA1E9B08-4DB4-4411-8744-B720DD527E35";
    public const string Generation5DeviceGuid = @"F6038B50-C07F-4dc5-965F-9F2A8B267148";
    public const string Generation6DeviceGuid = @"03C51513-AF43-4165-8D0F-E7E46EDA9466";
    public const string SncDeviceGuid = @"1F377813-9E21-4E2F-BBB8-9CB1F34CBEE3";
    #endregion

    public const string BrandName = "Sony";

    /// <summary>
    /// The brand text itself is used as the pattern; it has no regex metacharacters, so it matches
    /// literally and case-insensitively. Every discovery kit in this class shares it.
    /// </summary>
    private static readonly Regex BrandRegex = new Regex(BrandName, RegexOptions.IgnoreCase);

    /// <summary>
    /// Single map for device types and model names.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();


    #region SNC
    /// <summary>
    /// Unlike the generation types, SNC declares external network ports and registers no
    /// SetDeviceParameters delegate.
    /// </summary>
    private static void RegisterSnc(IPluginHost b) {
        DevType_RegInfo c = new DevType_RegInfo() {
            DeviceTypeGuid = new Guid(SncDeviceGuid),
            GetDiscoveryKit = delegate() {
                // The generation kits pass null for both of these arguments; this one also
                // supplies the SNC model pattern and a fixed credential pair.
                return new OnvifDiscoveryKit(BrandRegex, SncModelRegex, new NetworkCredential("admin", "admin"), RegexVerificationFlags.None);
            },
        };
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid] as string;
        c.DevTypeBrandName = BrandName;
        // The only device type here that lists an external port. It uses the catalog default,
        // which goes with the ExternalNetworkPorts flag set on the next line.
        c.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        c.Capabilities = DevType_Capabilities.Discovery | DevType_Capabilities.DualMediaStream | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts;
        // Every video slot gets SncCameraStream whatever the sub-stream format, so the H.264 and
        // MJPEG entries registered below share one provider type.
        c.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService _ = new CameraService(conParam, subParams) {
                // note it is really own credentials (not admin/admin)
                PtzController = new SonyPtzControl(conParam.Address, conParam.Login, conParam.Password),
            };

            _.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(SncCameraStream);
            _.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(SncCameraStream);
            // SNC and the 6th generation map the motion slot to MotionAlarmStream, while
            // generations 2 to 5 use ObjectDetectionProvider.
            _.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(MotionAlarmStream);

            // The extra slots are filled only when exactly two sub-streams are passed; with one
            // sub-stream, or with three or more, the extra stream types stay unmapped.
            if(2 == subParams.Length) {
                _.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(SncCameraStream);
                _.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(SncCameraStream);
            }

            return _;
        };
        b.RegisterDevType(c);
        // Both SNC entries declare audio with video over HTTP, where every generation entry
        // declares HTTP alone.
        MediaStream_RegInfo i = new MediaStream_RegInfo() {
            DeviceTypeGuid = c.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.AudioAndVideo | NetworkConnectionTypes.Http,
        };
        // These five slot types match the keys the factory can fill, including the two extra slots
        // that exist only with a second sub-stream.
        i.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream;
        b.RegisterMediaStreamInfo(i);

        MediaStream_RegInfo s = new MediaStream_RegInfo() {
            DeviceTypeGuid = c.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.AudioAndVideo | NetworkConnectionTypes.Http,
        };
        s.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream;
        b.RegisterMediaStreamInfo(s);
    }
    #endregion

    #region 6th generation
    /// <summary>
    /// Like SNC, this method is static and sets no SetDeviceParameters delegate, so device settings
    /// are not pushed for this type.
    /// </summary>
    private static void RegisterGeneration6(IPluginHost b) {
        DevType_RegInfo c = new DevType_RegInfo() {
            DeviceTypeGuid = new Guid(Generation6DeviceGuid),
            GetDiscoveryKit = delegate() {
                // Discovery here relies on the brand pattern alone, with no model pattern and no
                // credentials.
                return new OnvifDiscoveryKit(BrandRegex, null, null, RegexVerificationFlags.None);
            },
        };
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid] as string;
        c.DevTypeBrandName = BrandName;
        // DualMediaStream is set, so a second sub-stream can reach the ExtraStream slot below.
        c.Capabilities = DevType_Capabilities.Discovery | DevType_Capabilities.DualMediaStream | DevType_Capabilities.Ptz;
        c.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService _ = new CameraService(conParam, subParams) {
                PtzController = new SonyPtzControl(conParam.Address, conParam.Login, conParam.Password),
            };

            // MJPEG selects the JPEG image provider, and any other format selects the filtered
            // video provider. For example, with H.264 first and MJPEG second, Primary gets
            // FilteredVideoProvider and ExtraStream gets JpegImageProvider.
            Type t =
                subParams[0].StreamFormat == VideoStreamFormats.MJpeg
                    ? typeof(JpegImageStream)
                    : typeof(ImageStreamClient);

            // No PrimarySecondary or ExtraArchiveStream slot is mapped for this type, and the
            // registrations below leave them out too.
            _.StreamProviderTypes[ChannelStreamTypes.Primary] = t;
            _.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(MotionAlarmStream);

            // Any count above one fills ExtraStream from the second sub-stream; a third or later
            // sub-stream is ignored. Index 0 above assumes that at least one sub-stream is passed.
            if(subParams.Length > 1) {
                Type p = subParams[1].StreamFormat == VideoStreamFormats.MJpeg
                             ? typeof(JpegImageStream)
                             : typeof(ImageStreamClient);
                _.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = p;
            }

            return _;
        };
        b.RegisterDevType(c);
        // Both entries declare HTTP only and list just the three slot types that the factory
        // fills.
        MediaStream_RegInfo i = new MediaStream_RegInfo() {
            DeviceTypeGuid = c.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        i.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
        b.RegisterMediaStreamInfo(i);
        MediaStream_RegInfo s = new MediaStream_RegInfo() {
            DeviceTypeGuid = c.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        s.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
        b.RegisterMediaStreamInfo(s);
    }
    #endregion

    /// <summary>
    /// Instances hold no state; every registration value lives in static members.
    /// </summary>
    public MacroscopPlugin30() {
    }

    /// <summary>
    /// Runs once, before the class is first used, so ModelNames is full before any Register method
    /// called from Initialize reads it.
    /// </summary>
    static MacroscopPlugin30() {
        // Dictionary.Add throws on a repeated key, so the six Guid constants must stay distinct.
        ModelNames.Add(new Guid(Generation1DeviceGuid), "1st generation");
        ModelNames.Add(new Guid(Generation2DeviceGuid), "2nd generation");
        ModelNames.Add(new Guid(Generation34DeviceGuid), "3rd, 4th generation");
        ModelNames.Add(new Guid(Generation5DeviceGuid), "5th generation");
        ModelNames.Add(new Guid(Generation6DeviceGuid), "6th generation");
        ModelNames.Add(new Guid(SncDeviceGuid), "SNC");

        // Each Guid and name pair is also handed to DeviceTypeRegistry. Dictionary enumeration
        // order is not specified, so nothing should depend on the order in which models are
        // registered there.
        foreach(Guid _ in ModelNames.Keys) {
            DeviceTypeRegistry.RegisterModel(_, ModelNames[_] as string);
        }
    }

    #region IPlugin implementation
    public Guid Id {
        // Builds a new Guid on each read, but always from the same literal, so the plugin identity
        // stays constant.
        get { return new Guid("E21840EA-5C56-4923-B013-C436ADD60D3E"); }
    }

    public string Name {
        // The plugin's name is the same brand constant used for discovery and for every device
        // type.
        get { return BrandName; }
    }

    public string VendorName {
        get { return @"Macroscop"; }
    }

    public void Initialize(IPluginHost host) {
        // The log manager is taken from the host before any device type is registered. The six
        // registrations then run in a fixed order.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterGeneration1(host);
        RegisterGeneration2(host);
        RegisterGeneration34(host);
        RegisterGeneration5(host);
        RegisterGeneration6(host);
        RegisterSnc(host);
    }
    #endregion

    #region 1st generation
    /// <summary>
    /// This method is an instance method, unlike the 6th-generation and SNC ones, but it uses no
    /// instance state.
    /// </summary>
    private void RegisterGeneration1(IPluginHost b) {
        DevType_RegInfo c = new DevType_RegInfo() {
            GetDiscoveryKit = delegate() {
                return new OnvifDiscoveryKit(BrandRegex, null, null, RegexVerificationFlags.None);
            },
            DeviceTypeGuid = new Guid(Generation1DeviceGuid),
        };
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid] as string;
        c.DevTypeBrandName = BrandName;
        // Without DualMediaStream this type has only a Primary video slot, which matches the
        // single MJPEG entry below.
        c.Capabilities = DevType_Capabilities.Discovery | DevType_Capabilities.Ptz;
        c.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService _1 = new CameraService(conParam, subParams) {
                PtzController = new SonyPtzControl(conParam.Address, conParam.Login, conParam.Password),
            };

            // Only MJPEG gets a provider. For any other format the service comes back with no
            // Primary mapping and only a PTZ controller.
            if(subParams[0].StreamFormat == VideoStreamFormats.MJpeg) {
                _1.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(Generation1MjpegStream);
            }

            return _1;
        };
        // Pushes one sub-stream's settings through the provider type's static SetCameraSettings.
        // It returns true in every case, even for formats it takes no action on.
        c.SetDeviceParameters = delegate(ConnectionParameters conParams, SubStreamParameters subParams) {
            if(subParams.StreamFormat == VideoStreamFormats.MJpeg) {
                Generation1MjpegStream.SetCameraSettings(conParams, subParams);
            }

            return true;
        };
        b.RegisterDevType(c);
        // The Guid is built again from the constant instead of reusing c.DeviceTypeGuid; both give
        // equal values.
        MediaStream_RegInfo e = new MediaStream_RegInfo() {
            DeviceTypeGuid = new Guid(Generation1DeviceGuid),
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        e.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        // Bitrate is offered as an extra parameter and quality as a device parameter; every list
        // in this class ends with a None entry.
        e.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.Bitrate, DeviceParameters.None, };
        e.Capabilities.SupportedDeviceParameters = new[] { DeviceParameters.QualityParameter, DeviceParameters.None, };
        b.RegisterMediaStreamInfo(e);
    }
    #endregion

    #region 2nd generation
    private void RegisterGeneration2(IPluginHost b) {
        DevType_RegInfo c = new DevType_RegInfo() {
            GetDiscoveryKit = delegate() {
                return new OnvifDiscoveryKit(BrandRegex, null, null, RegexVerificationFlags.None);
            },
            DeviceTypeGuid = new Guid(Generation2DeviceGuid),
        };
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid] as string;
        c.DevTypeBrandName = BrandName;
        c.Capabilities = DevType_Capabilities.Discovery | DevType_Capabilities.Ptz;
        c.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService _1 = new CameraService(conParam, subParams) {
                PtzController = new SonyPtzControl(conParam.Address, conParam.Login, conParam.Password),
            };

            // The motion slot is mapped before the format check, so it is present even when the
            // format matches neither branch.
            _1.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(ObjectDetectionProvider);

            if(subParams[0].StreamFormat == VideoStreamFormats.MJpeg) {
                // This is the same type that Generation1MjpegStream aliases, so the 1st and 2nd
                // generations share one MJPEG provider and one settings routine.
                _1.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MjpegCameraStream5);
                _1.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(MjpegCameraStream5);
            } else if(subParams[0].StreamFormat == VideoStreamFormats.MPEG4) {
                _1.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(Mpeg4CameraStream3);
                _1.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(Mpeg4CameraStream3);
            }

            return _1;
        };
        // Picks the settings routine by the same format test the factory uses, so each format
        // configures the camera through the provider type that later streams it.
        c.SetDeviceParameters = delegate(ConnectionParameters conParams, SubStreamParameters subParams) {
            if(subParams.StreamFormat == VideoStreamFormats.MJpeg) {
                MjpegCameraStream5.SetCameraSettings(conParams, subParams);
            } else if(subParams.StreamFormat == VideoStreamFormats.MPEG4) {
                Mpeg4CameraStream3.SetCameraSettings(conParams, subParams);
            }

            return true;
        };
        b.RegisterDevType(c);
        MediaStream_RegInfo e = new MediaStream_RegInfo() {
            DeviceTypeGuid = new Guid(Generation2DeviceGuid),
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        // PrimarySecondary is listed although DualMediaStream is not set; the factory fills it
        // from the first sub-stream, so it carries the same format as Primary.
        e.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.MdStream;
        e.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.Bitrate, DeviceParameters.None, };
        e.Capabilities.SupportedDeviceParameters = new[] { DeviceParameters.QualityParameter, DeviceParameters.None, };
        b.RegisterMediaStreamInfo(e);
        MediaStream_RegInfo f = new MediaStream_RegInfo() {
            DeviceTypeGuid = new Guid(Generation2DeviceGuid),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        f.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.MdStream;
        f.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.Bitrate, DeviceParameters.None, };
        f.Capabilities.SupportedDeviceParameters = new[] { DeviceParameters.QualityParameter, DeviceParameters.None, };
        b.RegisterMediaStreamInfo(f);
    }
    #endregion

    #region 3rd, 4th generation
    private void RegisterGeneration34(IPluginHost b) {
        DevType_RegInfo c = new DevType_RegInfo() {
            GetDiscoveryKit = delegate() {
                return new OnvifDiscoveryKit(BrandRegex, null, null, RegexVerificationFlags.None);
            },
            DeviceTypeGuid = new Guid(Generation34DeviceGuid),
        };
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid] as string;
        c.DevTypeBrandName = BrandName;
        // Generations 3 and 4 share this single device type and are the only generations here
        // besides the 6th that set DualMediaStream.
        c.Capabilities = DevType_Capabilities.Discovery | DevType_Capabilities.DualMediaStream | DevType_Capabilities.Ptz;
        c.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService i = new CameraService(conParam, subParams) {
                PtzController = new SonyPtzControl(conParam.Address, conParam.Login, conParam.Password),
            };

            i.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(ObjectDetectionProvider);

            // MJPEG maps to MjpegCameraStream3, MPEG-4 to HttpCameraStream and H.264 to
            // H264CameraStream3. Any other format leaves both main slots unmapped.
            if(subParams[0].StreamFormat == VideoStreamFormats.MJpeg) {
                i.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MjpegCameraStream3);
                i.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(MjpegCameraStream3);
            } else if(subParams[0].StreamFormat == VideoStreamFormats.MPEG4) {
                i.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(HttpCameraStream);
                i.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(HttpCameraStream);
            } else if(subParams[0].StreamFormat == VideoStreamFormats.H264) {
                i.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(H264CameraStream3);
                i.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(H264CameraStream3);
            }

            // The second sub-stream fills ExtraStream and ExtraArchiveStream by the same format
            // table, but only when exactly two sub-streams are passed. For example, H.264 plus
            // MJPEG gives H264CameraStream3 for the main slots and MjpegCameraStream3 for the
            // extra ones.
            if(2 == subParams.Length) {
                if(subParams[1].StreamFormat == VideoStreamFormats.MJpeg) {
                    i.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(MjpegCameraStream3);
                    i.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(MjpegCameraStream3);
                } else if(subParams[1].StreamFormat == VideoStreamFormats.MPEG4) {
                    i.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(HttpCameraStream);
                    i.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(HttpCameraStream);
                } else if(subParams[1].StreamFormat == VideoStreamFormats.H264) {
                    i.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(H264CameraStream3);
                    i.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(H264CameraStream3);
                }
            }

            return i;
        };
        // Takes a single sub-stream's parameters, so with two sub-streams of different formats
        // each one reaches its own provider type's settings routine.
        c.SetDeviceParameters = delegate(ConnectionParameters conParams, SubStreamParameters subParams) {
            if(subParams.StreamFormat == VideoStreamFormats.MJpeg) {
                MjpegCameraStream3.SetCameraSettings(conParams, subParams);
            } else if(subParams.StreamFormat == VideoStreamFormats.MPEG4) {
                HttpCameraStream.SetCameraSettings(conParams, subParams);
            } else if(subParams.StreamFormat == VideoStreamFormats.H264) {
                H264CameraStream3.SetCameraSettings(conParams, subParams);
            }

            return true;
        };
        b.RegisterDevType(c);
        // Three entries follow, one per format. Each lists all five slot types and the same
        // parameter lists, matching the formats the factory handles.
        MediaStream_RegInfo e = new MediaStream_RegInfo() {
            DeviceTypeGuid = new Guid(Generation34DeviceGuid),
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        e.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream;
        e.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.Bitrate, DeviceParameters.None, };
        e.Capabilities.SupportedDeviceParameters = new[] { DeviceParameters.QualityParameter, DeviceParameters.None, };
        b.RegisterMediaStreamInfo(e);
        MediaStream_RegInfo f = new MediaStream_RegInfo() {
            DeviceTypeGuid = new Guid(Generation34DeviceGuid),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        f.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream;
        f.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.Bitrate, DeviceParameters.None, };
        f.Capabilities.SupportedDeviceParameters = new[] { DeviceParameters.QualityParameter, DeviceParameters.None, };
        b.RegisterMediaStreamInfo(f);
        MediaStream_RegInfo g = new MediaStream_RegInfo() {
            DeviceTypeGuid = new Guid(Generation34DeviceGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        g.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream;
        g.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.Bitrate, DeviceParameters.None, };
        g.Capabilities.SupportedDeviceParameters = new[] { DeviceParameters.QualityParameter, DeviceParameters.None, };
        b.RegisterMediaStreamInfo(g);
    }
    #endregion

    #region 5th generation
    private void RegisterGeneration5(IPluginHost b) {
        DevType_RegInfo c = new DevType_RegInfo() {
            GetDiscoveryKit = delegate() {
                return new OnvifDiscoveryKit(BrandRegex, null, null, RegexVerificationFlags.None);
            },
            DeviceTypeGuid = new Guid(Generation5DeviceGuid),
        };
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid] as string;
        c.DevTypeBrandName = BrandName;
        // No DualMediaStream is set, so only the first sub-stream is used and no extra slots are
        // mapped or registered.
        c.Capabilities = DevType_Capabilities.Discovery | DevType_Capabilities.Ptz;
        c.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService i = new CameraService(conParam, subParams) {
                PtzController = new SonyPtzControl(conParam.Address, conParam.Login, conParam.Password),
            };

            i.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(ObjectDetectionProvider);

            if(subParams[0].StreamFormat == VideoStreamFormats.MJpeg) {
                // MJPEG here uses MjpegJpegCameraStream, a different provider from the MJPEG
                // providers of earlier generations.
                i.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MjpegJpegCameraStream);
                i.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(MjpegJpegCameraStream);
            } else if(subParams[0].StreamFormat == VideoStreamFormats.MPEG4) {
                // MPEG-4 shares HttpCameraStream with generations 3 and 4, so a change to that
                // type affects both device types.
                i.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(HttpCameraStream);
                i.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(HttpCameraStream);
            } else if(subParams[0].StreamFormat == VideoStreamFormats.H264) {
                // H.264 uses H264CameraStream, not the H264CameraStream3 used by generations 3 and
                // 4.
                i.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(H264CameraStream);
                i.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(H264CameraStream);
            }

            return i;
        };
        // Mirrors the factory's format test. A format outside the three known ones pushes nothing,
        // yet the delegate still reports true.
        c.SetDeviceParameters = delegate(ConnectionParameters conParams, SubStreamParameters subParams) {
            if(subParams.StreamFormat == VideoStreamFormats.MJpeg) {
                MjpegJpegCameraStream.SetCameraSettings(conParams, subParams);
            } else if(subParams.StreamFormat == VideoStreamFormats.MPEG4) {
                HttpCameraStream.SetCameraSettings(conParams, subParams);
            } else if(subParams.StreamFormat == VideoStreamFormats.H264) {
                H264CameraStream.SetCameraSettings(conParams, subParams);
            }

            return true;
        };
        b.RegisterDevType(c);
        MediaStream_RegInfo e = new MediaStream_RegInfo() {
            DeviceTypeGuid = new Guid(Generation5DeviceGuid),
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        // Each of the three entries lists Primary, PrimarySecondary and MdStream only, matching
        // the slots the factory fills for this type.
        e.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.MdStream;
        e.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.Bitrate, DeviceParameters.None, };
        e.Capabilities.SupportedDeviceParameters = new[] { DeviceParameters.QualityParameter, DeviceParameters.None, };
        b.RegisterMediaStreamInfo(e);
        MediaStream_RegInfo f = new MediaStream_RegInfo() {
            DeviceTypeGuid = new Guid(Generation5DeviceGuid),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        f.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.MdStream;
        f.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.Bitrate, DeviceParameters.None, };
        f.Capabilities.SupportedDeviceParameters = new[] { DeviceParameters.QualityParameter, DeviceParameters.None, };
        b.RegisterMediaStreamInfo(f);
        MediaStream_RegInfo g = new MediaStream_RegInfo() {
            DeviceTypeGuid = new Guid(Generation5DeviceGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        g.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.MdStream;
        g.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.Bitrate, DeviceParameters.None, };
        g.Capabilities.SupportedDeviceParameters = new[] { DeviceParameters.QualityParameter, DeviceParameters.None, };
        b.RegisterMediaStreamInfo(g);
    }
    #endregion
}
