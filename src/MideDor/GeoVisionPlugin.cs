/*
 * Registers a plugin's device types with the host. A static constructor fills devTypesByGuid with
 * four model names and records each one in DeviceTypeRegistry. Initialize then hands the host's
 * log manager to LogFacade and calls the four RegisterDevices methods. Each of those builds a
 * DevType_RegInfo from a GUID constant, the brand constant and the model name looked up in
 * devTypesByGuid. It attaches a factory that builds the camera service and maps channel stream
 * types to provider classes, registers the type, and then registers its media stream formats.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.GeoVision.Models.GV_IOBox.IO;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MideDor {
public class GeoVisionPlugin : IPlugin {
    /// <summary>
    /// Unanchored and case-insensitive, so it matches anywhere in the checked text: "GV-", then one
    /// listed prefix, then at least one more character. For example "gv-bx520" matches, but a bare
    /// "GV-BX" does not, because .+ needs a character after the prefix.
    /// </summary>
    static private readonly Regex DeviceTypesVerificator = new Regex(@"GV-(PPTZ|CV|BX|BL|CB|FD|FE|MDR|MFD|PT|VD).+", RegexOptions.IgnoreCase);
    
    /// <summary>
    /// RegisterDevices2 lists these GUIDs as alternative identities of its one dev type. GVDC1 is a
    /// different value from GVDC1_ID.
    /// </summary>
    const string GVDC1 = "3C3CB297-3365-453c-ACF3-9758CECAFF4B";
    const string GVPZ1 = "D4C09F8F-C68A-4132-A3EB-E9BD1E996B68";
    const string GVPZ2 = "F3004DAF-9B4D-4A43-B122-D0756B4C9771";
    const string GVPZ3 = "3AD49BE8-8D70-49CB-9605-E6DA238FBFF2";
    const string GVPZ4 = "8976E4FA-A6F5-41F2-8235-993926C8BF58";
    const string GVPZ5 = "3632C661-5D55-413F-96AE-C551AFC17289";
    const string GVPZ6 = "8825B7CA-4F1E-42A6-BB5D-40CBF5E14AB8";
    const string GVPZ7 = "2C0F3FBA-2ECF-485C-9DCE-D5C6E842CD75";
    const string GVPZ8 = "2947FC69-AE12-49A7-A437-A7F4F265640E";

    /// <summary>
    /// Main device-type GUIDs, one for each RegisterDevices method. Each is also a key in
    /// devTypesByGuid, which those methods index directly, so a GUID missing from the dictionary
    /// throws KeyNotFoundException.
    /// </summary>
    const string GVDC1_ID = "0A94FFF3-C3A0-4A73-BD25-CCCCCEBF72D0";
    const string GVPZ_ID  = "737CE623-5D27-43D1-AA49-216D91653B76";
    const string GVIOB_ID = "DF72D244-8F1D-4239-AD9F-F76FFA7D45EE";
    const string GVVS_ID  = "5E345385-F0EA-4AC8-A372-54A6F510F9E5";

    const string GeovisionBrand = "GeoVision";

    /// <summary>
    /// Matches the two words with optional whitespace and at most one hyphen between them, in any
    /// letter case. Both discovery kits use it as their brand filter.
    /// </summary>
    static private readonly Regex BrandVerificator = new Regex(@"Geo\s*-?\s*Vision", RegexOptions.IgnoreCase);

    /// <summary>
    /// Only the static constructor fills this dictionary, and it runs before any static member is
    /// used, so the lookups in the RegisterDevices methods find their keys.
    /// </summary>
    static private readonly Dictionary<Guid, string> devTypesByGuid = new Dictionary<Guid, string>();


    /// <summary>
    /// The multi-channel type has no discovery kit and registers H264 only. Its media streams are
    /// registered in one RegisterMediaStreams helper call that covers all five stream types.
    /// </summary>
    private static void RegisterDevices4( IPluginHost host ) // For GV-VS devices
    {
        // Create and register the parameters of the dev type
        DevType_RegInfo vsDevType = new DevType_RegInfo();
        Guid vsDevTypeGuid = new Guid( GVVS_ID );
        vsDevType.DeviceTypeGuid = vsDevTypeGuid;
        vsDevType.DevTypeModelName = devTypesByGuid[vsDevTypeGuid];
        vsDevType.DevTypeBrandName = GeovisionBrand;
        vsDevType.Capabilities = DevType_Capabilities.MultipleChannels | DevType_Capabilities.Video | DevType_Capabilities.ActiveAudioOut | DevType_Capabilities.PassiveAudioOut | DevType_Capabilities.MediaStreams;
        vsDevType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { 
                                                                                          OnvifPlugin.OnvifPortDescriptor,
                                                                                          NetworkPortCatalog.DefaultPortDescriptor };

        // Create the constructor for this type of dev type
        vsDevType.GetCameraService = ( conParams, subParams ) => {
            // Unlike the other factories, this builds an OnvifFrameProvider and fills
            // SubStreamProviders, mapping all five stream types to the same connection class.
            OnvifFrameProvider vsDev = new OnvifFrameProvider( conParams, subParams );
            vsDev.SubStreamProviders[ChannelStreamTypes.Primary  ] = typeof( OnvifStreamConnection );
            vsDev.SubStreamProviders[ChannelStreamTypes.ExtraStream  ] = typeof( OnvifStreamConnection );
            vsDev.SubStreamProviders[ChannelStreamTypes.Secondary      ] = typeof( OnvifStreamConnection );
            vsDev.SubStreamProviders[ChannelStreamTypes.MjpegSecondary      ] = typeof( OnvifStreamConnection );
            vsDev.SubStreamProviders[ChannelStreamTypes.MdStream] = typeof( OnvifStreamConnection );
            return vsDev;
        };

        // Register the dev type in the config manager
        host.RegisterDevType( vsDevType );

        // Register Media Stream Info
        // --------------------------
        MediaStreamRegistrationExtensions.RegisterMediaStreams( host, vsDevTypeGuid, new VideoStreamFormats[] { VideoStreamFormats.H264 },
            NetworkConnectionTypes.RTSP | NetworkConnectionTypes.HTTP,
            new MediaStream_Capabilities() {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Secondary | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.MdStream
            } );
    }


    /// <summary>
    /// Registers one dev type that the GUIDs in DeviceAlternativeGuids also resolve to. Discovery
    /// checks both brand and model expressions, PTZ is handled by OnvifPtzController, and three
    /// stream formats are registered.
    /// </summary>
    private static void RegisterDevices2( IPluginHost host ) // For GV-PTZ devices
    {
        // Create and register the parameters of the dev type
        DevType_RegInfo ptzDevType = new DevType_RegInfo() {
            DeviceTypeGuid = new Guid( GVPZ_ID ),
            DevTypeBrandName = GeovisionBrand
        };

        ptzDevType.DevTypeModelName = devTypesByGuid[ptzDevType.DeviceTypeGuid];

        // Nine further GUIDs that resolve to this same dev type.
        ptzDevType.DeviceAlternativeGuids = new Guid[] { 
                                  new Guid(GVDC1),
                                  new Guid(GVPZ3),
                                  new Guid(GVPZ2),
                                  new Guid(GVPZ6),
                                  new Guid(GVPZ1),
                                  new Guid(GVPZ5),
                                  new Guid(GVPZ4),
                                  new Guid(GVPZ8),
                                  new Guid(GVPZ7) };

        // Each call builds a new kit. The verificator gets both regular expressions and the
        // ValidateLogin flag, whereas RegisterDevices1 passes the brand expression only, with
        // flags None.
        ptzDevType.GetDiscoveryKit = () => {
            var discoveryKit = new DiscoveryKit ()
            {
                AuthInformation = new System.Net.NetworkCredential("admin","admin")
            };

            OnvifDeviceFinder deviceFinder = new OnvifDeviceFinder();
            OnvifDeviceVerificator deviceVerificator = new OnvifDeviceVerificator( BrandVerificator, DeviceTypesVerificator, RegexVerificationFlags.ValidateLogin );

            discoveryKit.AddTools( deviceFinder, deviceVerificator );
            return discoveryKit;
        };

        
        ptzDevType.Capabilities = DevType_Capabilities.Inputs | DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.MediaStreams;
        ptzDevType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { 
                                                                                          OnvifPlugin.OnvifPortDescriptor,
                                                                                          NetworkPortCatalog.DefaultPortDescriptor };
        ptzDevType.GetCameraService = (connParameters, subStreamsParameters) => {
            CameraService ptzDevice = new CameraService(connParameters, subStreamsParameters)  { 
                PtzController = new OnvifPtzController(connParameters, false)
            };

            // PsiaRtspFrameProvider serves every mapped slot whatever the substream format, unlike
            // the DC factory, which switches on the format.
            ptzDevice.StreamClasses [ChannelStreamTypes.Primary] = typeof( PsiaRtspFrameProvider );
            ptzDevice.StreamClasses [ChannelStreamTypes.Secondary    ] = typeof( PsiaRtspFrameProvider );
            
            // ExtraStream and MjpegSecondary are mapped only when exactly two substream parameter
            // sets are given. With one, or with three, only Primary and Secondary get a provider.
            if( subStreamsParameters.Length == 2 ) {
                ptzDevice.StreamClasses [ChannelStreamTypes.ExtraStream] = typeof( PsiaRtspFrameProvider );
                ptzDevice.StreamClasses [ChannelStreamTypes.MjpegSecondary    ] = typeof( PsiaRtspFrameProvider );
            }

            return ptzDevice;
        };

        // Register the dev type in the config manager
        // IMPORTANT: Registering Dev Types must be done before registering Media Streams
        host.RegisterDevType( ptzDevType );


        // Register Media Stream Info
        // --------------------------
        MediaStream_RegInfo h264StreamInfo = new MediaStream_RegInfo() {
            DeviceTypeGuid = ptzDevType.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RTSP | NetworkConnectionTypes.HTTP
        };
        // Unlike the DC type, none of the three formats registered here lists MdStream among its
        // supported stream types.
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Secondary  | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary;
        host.RegisterMediaStreamInfo( h264StreamInfo );

        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo() {
            DeviceTypeGuid = ptzDevType.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.RTSP | NetworkConnectionTypes.HTTP
        };
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Secondary  | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary;
        host.RegisterMediaStreamInfo( mjpegStreamInfo );

        MediaStream_RegInfo smtMPEGstreamInfo = new MediaStream_RegInfo() {
            DeviceTypeGuid = ptzDevType.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.SmartMPEG,
            ConnectionType = NetworkConnectionTypes.RTSP | NetworkConnectionTypes.HTTP
        };
        smtMPEGstreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Secondary  | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary;
        // The SmartMPEG entry goes through MediaStreamRegistrar.RegisterIfKnownFormat instead of
        // straight to host.RegisterMediaStreamInfo like the two entries above.
        MediaStreamRegistrar.RegisterIfKnownFormat( host, smtMPEGstreamInfo );
    }


    /// <summary>
    /// An input/output type with only the Inputs and Outputs capabilities, no discovery kit and no
    /// port descriptors.
    /// </summary>
    private static void RegisterDevices3( IPluginHost host ) // For GV-IOBox devices
    {
        // Create and register the parameters of the dev type
        DevType_RegInfo devType = new DevType_RegInfo();
        devType.DeviceTypeGuid = new Guid( GVIOB_ID );
        devType.DevTypeModelName = devTypesByGuid[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = GeovisionBrand;
        devType.Capabilities = DevType_Capabilities.Inputs | DevType_Capabilities.Outputs;
        
        // Create the constructor for this type of dev type
        devType.GetCameraService = ( conParam, subParams ) => {
            CameraService gvDev = new CameraService( conParam, subParams );
            // IO and Primary both map to the same substream class, matching the two stream types
            // registered for the MJPEG format below.
            gvDev.StreamClasses[ChannelStreamTypes.IO         ] = typeof( GVIOBox_Substream );
            gvDev.StreamClasses[ChannelStreamTypes.Primary] = typeof( GVIOBox_Substream );
            return gvDev;
        };

        // Register the dev type in the config manager
        host.RegisterDevType( devType );


        // Register Media Stream Info
        // --------------------------
        MediaStream_RegInfo mStreamInfo = new MediaStream_RegInfo() {
            DeviceTypeGuid = new Guid( GVIOB_ID ),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.RTSP
        };
        mStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.IO | ChannelStreamTypes.Primary;
        host.RegisterMediaStreamInfo( mStreamInfo );                                                             
    }



    /// <summary>
    /// Runs once, before the class is first used. Each model name is stored for the RegisterDevices
    /// lookups and also registered in DeviceTypeRegistry. Dictionary.Add throws on a duplicate key,
    /// so the four ID constants must stay distinct.
    /// </summary>
    static GeoVisionPlugin() {
        devTypesByGuid.Add( new Guid( GVDC1_ID ), "SDxxx(S)" );
        devTypesByGuid.Add( new Guid( GVIOB_ID ), "GVIOBox" );
        devTypesByGuid.Add( new Guid( GVPZ_ID ), "PPTZ, Bx, Cx, Fx, Mxx, PT, VD" );
        devTypesByGuid.Add( new Guid( GVVS_ID ), "VS21600" );

        foreach(var guid in devTypesByGuid.Keys ) {
            DeviceTypeRegistry.RegisterModel( guid, devTypesByGuid[guid] );
        }
    }

    public Guid Id {
        // Builds a new Guid on every read, always from the same literal, so callers get equal
        // values.
        get { return new Guid("59E91A3D-66F1-4846-9491-4B9C73957DA3"); }
    }

    public string Name {
        get { return GeovisionBrand; }
    }

    public string Description {
        get {
            return string.Empty;
        }
    }

    /// <summary>
    /// The log manager is assigned to LogFacade before any dev type is registered. The types are
    /// then registered in the order DC, IOBox, PTZ, VS, which differs from the numbering of the
    /// methods.
    /// </summary>
    public void Initialize( IPluginHost host )
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterDevices1( host );
        RegisterDevices3( host );
        RegisterDevices2( host );
        RegisterDevices4( host );
    }


    /// <summary>
    /// Registers the DC type, whose factory picks frame providers by each substream's format. It
    /// uses a CGI-based PTZ controller and a TCP motion stream, and registers MJPEG and H264.
    /// </summary>
    private static void RegisterDevices1 ( IPluginHost host ) // For GV-DC devices
    {
        // Create and register the parameters of the dev type
        DevType_RegInfo dcDevType = new DevType_RegInfo();
        
        // Discovery filters by brand only: the model expression and the following argument are
        // null, and the flags are None.
        dcDevType.GetDiscoveryKit = () => new OnvifDiscoveryKit( BrandVerificator, null, null, RegexVerificationFlags.None );
            
        dcDevType.DeviceTypeGuid = new Guid( GVDC1_ID );
        dcDevType.DevTypeModelName = devTypesByGuid[dcDevType.DeviceTypeGuid];
        dcDevType.DevTypeBrandName = GeovisionBrand;
        dcDevType.Capabilities = DevType_Capabilities.Inputs | DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.MediaStreams;
        // Only the default port descriptor, without the OnvifPlugin descriptor that the PTZ and VS
        // types add.
        dcDevType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { 
                                                                                          NetworkPortCatalog.DefaultPortDescriptor };

        // Create the constructor for this type of dev type
        // -------------------------------------------------
        dcDevType.GetCameraService = ( conParam, subParams ) => {
            // PTZ is handled by CgiPtzController4, built from the address, login and password, not
            // by the OnvifPtzController used by the PTZ type.
            CameraService ret = new CameraService( conParam, subParams ) {
                PtzController = new CgiPtzController4( conParam.Address, conParam.Login, conParam.Password )
            };

            ret.StreamClasses [ChannelStreamTypes.MdStream] = typeof( TcpMotionProvider );

            // subParams must hold at least one entry, or indexing throws. The first substream's
            // format picks the Primary and Secondary provider, and a format other than MJPEG or
            // H264 leaves both unmapped. For example, [H264, MJPEG] gives H264FrameProvider5 for
            // Primary and Secondary and JpegFrameProvider for ExtraStream and MjpegSecondary.
            if ( subParams[0].StreamFormat == VideoStreamFormats.MJPEG ) {
                ret.StreamClasses [ChannelStreamTypes.Primary] = typeof( JpegFrameProvider );
                ret.StreamClasses [ChannelStreamTypes.Secondary    ] = typeof( JpegFrameProvider );

            } else if ( subParams[0].StreamFormat == VideoStreamFormats.H264 ) {
                ret.StreamClasses [ChannelStreamTypes.Primary] = typeof( H264FrameProvider5 );
                ret.StreamClasses [ChannelStreamTypes.Secondary    ] = typeof( H264FrameProvider5 );
            }

            // The second entry sets ExtraStream and MjpegSecondary only when exactly two entries
            // are given. MdStream is mapped above whatever the formats are.
            if ( subParams.Length == 2 ) {
                if ( subParams[1].StreamFormat == VideoStreamFormats.MJPEG ) {
                    ret.StreamClasses [ChannelStreamTypes.ExtraStream] = typeof( JpegFrameProvider );
                    ret.StreamClasses [ChannelStreamTypes.MjpegSecondary    ] = typeof( JpegFrameProvider );

                } else if ( subParams[1].StreamFormat == VideoStreamFormats.H264 ) {
                    ret.StreamClasses [ChannelStreamTypes.ExtraStream] = typeof( H264FrameProvider5 );
                    ret.StreamClasses [ChannelStreamTypes.MjpegSecondary    ] = typeof( H264FrameProvider5 );
                }
            }

            return ret;
        };

        // Register the dev type in the config manager
        // IMPORTANT: Registering Dev Types must be done before registering Media Streams
        host.RegisterDevType( dcDevType );


        // Register Media Stream Info
        // --------------------------
        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo() {
            DeviceTypeGuid = dcDevType.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.RTSP | NetworkConnectionTypes.HTTP
        };
        // Both formats list MdStream, matching the TcpMotionProvider mapping in the factory.
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Secondary | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.MdStream;
        host.RegisterMediaStreamInfo( mjpegStreamInfo );

        MediaStream_RegInfo h264StreamInfo = new MediaStream_RegInfo() {
            DeviceTypeGuid = dcDevType.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RTSP | NetworkConnectionTypes.HTTP
        };
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Secondary | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.MdStream;
        host.RegisterMediaStreamInfo( h264StreamInfo );
    }
}
}
