/*
 * Registers a family of IP camera models with the plugin host, giving each one a model name, a
 * discovery rule, a factory that builds a camera service and a callback that writes settings to
 * the camera. The static constructor fills ModelNames once and registers every model Guid with
 * DeviceTypeRegistry, before any instance is used. Initialize then calls one Register method per
 * model, and each builds a DevType_RegInfo and one MediaStream_RegInfo per video format, all tied
 * together by the same Guid. At run time the host calls GetCameraService, which picks stream
 * provider types by the first sub-stream's format, and SetDeviceParameters, which dispatches on
 * the given sub-stream's format in the same way.
 */
using System;
using System.Web;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Windows.Forms;
using Microsoft.CSharp;
using System.Runtime.InteropServices;
using Gardalor.MetadataManagement;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.Config.Resources;
using Gardalor.Exceptions;
using Basic;
using Basic.Device;
using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators;
using Basic.Device.Discovery.Verificators.RegularExpression;
using VideoFilters;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.VendorFilters;
using MpMjpegStream = MideDor_MJPEG_SubStream;

public class IpDevicePlugin3 : IPlugin
{

    /// <summary>
    /// Model identifiers are kept as strings and parsed with new Guid at every use. The ModelNames
    /// key, the DevType_RegInfo and every MediaStream_RegInfo of a model all come from the same
    /// constant, so their Guid values compare equal and the stream entries attach to the right
    /// device type.
    /// </summary>
    public const string Pt304lYh305Guid = "2E926E2B-7F86-4b27-893E-B6F68310D6BB";
    public const string NhYCsD100veGuid = "2830F57A-0DC3-497d-8076-3D6D8DF0CD54";
    public const string MpXdnGuid = "961CC1F3-1474-4700-B377-79126241BED1";
    public const string Mp3dn2Guid = "CE457D38-B3F9-4419-987E-5371FB393C2F";
    public const string CxmGuid = "935238FB-7FB8-4f2b-B6F0-9CC960F37089";
    public const string L9210PhaGuid = "B79D3D23-36C4-4685-B650-E68AC987E827";
    public const string T9000AGuid = "F100172A-0F2A-47BA-8616-3BEB3BA0A4BD";
    /// <summary>
    /// This one value serves three roles: the brand shown by the host, the plugin's Name, and the
    /// regular expression pattern handed to every discovery kit. Changing it changes all three, and
    /// any regex metacharacters put into it would be read as pattern syntax rather than literal
    /// text.
    /// </summary>
    public const string BrandName = "Ganz";

    /// <summary>
    /// Each Register method reads its display name from this map by Guid. If a Guid used in
    /// registration were missing here, the indexer would throw KeyNotFoundException inside
    /// Initialize and stop the registrations after it.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// The runtime runs a static constructor once, before the first static member access or
    /// instance creation, so the map is full before Initialize reads it. Dictionary.Add throws
    /// ArgumentException on a repeated Guid. The loop passes the models to
    /// DeviceTypeRegistry.RegisterModel in the dictionary's enumeration order, which Dictionary
    /// does not guarantee.
    /// </summary>
    static IpDevicePlugin3()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(Pt304lYh305Guid), "ZN-(PT304L, YH305)");
        ModelNames.Add(new Guid(T9000AGuid), "ZN-(T9000A, R9000A, C9000)");
        ModelNames.Add(new Guid(L9210PhaGuid), "ZN-(L9210PHA, LN9039PHA, D2024)");
        ModelNames.Add(new Guid(NhYCsD100veGuid), "ZN-(NH, Y, CS, D100VE)");
        ModelNames.Add(new Guid(CxmGuid), "ZN-(CxM, DTA, DTB, BT)");
        ModelNames.Add(new Guid(MpXdnGuid), "MP-xDN");
        ModelNames.Add(new Guid(Mp3dn2Guid), "MP-(xA, 3DN-2)");

        foreach (Guid modelGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(modelGuid, ModelNames[modelGuid]);
        }
    }

    /// <summary>
    /// A new Guid is parsed on every read, but it always has the same value, so callers should
    /// compare Ids by value.
    /// </summary>
    public Guid Id => new Guid("58A92255-4E38-4aec-9D53-8D92AE51E955");

    public string Name => BrandName;

    public string HostProduct => "Macroscop";

    /// <summary>
    /// The host's camera log manager is assigned before any registration runs. The seven Register
    /// calls do not depend on each other, but their order sets the order in which the host receives
    /// the device types, and an exception in one skips the ones after it.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterL9210Pha(host);
        RegisterT9000A(host);
        RegisterPt304lYh305(host);
        RegisterCxm(host);
        RegisterNhYCsD100ve(host);
        RegisterMpXdn(host);
        RegisterMp3dn2(host);
    }

    /// <summary>
    /// Registers a model with two formats: MJPEG over HTTP and MPEG4 over RTSP, each handled by its
    /// own provider type, plus a PTZ controller. RegisterT9000A repeats this method except for the
    /// Guid.
    /// </summary>
    private void RegisterL9210Pha(IPluginHost b)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        // The lambda builds a new case-insensitive Regex each time the host asks for a kit. The
        // pattern is not anchored, so it matches the brand name anywhere in the tested text, even
        // inside a longer word. All seven models use this same pattern, so the pattern alone does
        // not tell them apart.
        regInfo.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); };
        regInfo.DeviceTypeGuid = new Guid(L9210PhaGuid);
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DeviceParamsSupport;
        // A fresh service and PTZ controller are created per call from the connection's address,
        // login and password. Only subParams[0] chooses the provider, so the list must have at
        // least one entry or the indexing fails. For a format other than MJPEG or MPEG4, this
        // lambda sets no Primary provider type.
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            CameraService service = new CameraService(conParam, subParams);
            service.PtzController = new CgiPtzController3(conParam.Address, conParam.Login, conParam.Password);
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MjpegStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(VivotekRtspProvider);
            }
            return service;
        };
        // Settings go to the camera through the static SetCameraSettings of the provider type that
        // matches the sub-stream's format. The lambda returns true for every format, including
        // ones that match no branch and write nothing.
        regInfo.SetDeviceParameters = (conParams, subParam) =>
        {
            if (subParam.StreamFormat == VideoStreamFormats.MJPEG)
            {
                MjpegStream.SetCameraSettings(conParams, subParam);
            }
            else if (subParam.StreamFormat == VideoStreamFormats.MPEG4)
            {
                VivotekRtspProvider.SetCameraSettings(conParams, subParam);
            }
            return true;
        };
        b.RegisterDevType(regInfo);

        // Each MediaStream_RegInfo offers one format and connection type for this device Guid.
        // These two entries match the two branches of the factory above, and both offer only the
        // Primary stream type.
        MediaStream_RegInfo mjpegStream = new MediaStream_RegInfo();
        mjpegStream.DeviceTypeGuid = new Guid(L9210PhaGuid);
        mjpegStream.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStream.ConnectionType = NetworkConnectionTypes.http;
        mjpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        mjpegStream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStream.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.ConnCfg | DeviceParameters.SubStreams, DeviceParameters.General };
        b.RegisterMediaStreamInfo(mjpegStream);

        MediaStream_RegInfo mpeg4Stream = new MediaStream_RegInfo();
        mpeg4Stream.DeviceTypeGuid = new Guid(L9210PhaGuid);
        mpeg4Stream.StreamFormat = VideoStreamFormats.MPEG4;
        mpeg4Stream.ConnectionType = NetworkConnectionTypes.Rtsp;
        mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        mpeg4Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mpeg4Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.ConnCfg | DeviceParameters.SubStreams, DeviceParameters.General };
        b.RegisterMediaStreamInfo(mpeg4Stream);
    }

    /// <summary>
    /// Registers a model with a PTZ controller and a single MJPEG stream handled by the type
    /// aliased as MpMjpegStream in the using directives.
    /// </summary>
    private void RegisterMp3dn2(IPluginHost b)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo
        { GetDiscoveryKit = () => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); }, DeviceTypeGuid = new Guid(Mp3dn2Guid), DevTypeBrandName = BrandName };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DeviceParamsSupport;
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            CameraService service = new CameraService(conParam, subParams) { PtzController = new CgiPtzController3(conParam.Address, conParam.Login, conParam.Password) };
            // Only MJPEG gets a provider; a first sub-stream of any other format leaves Primary
            // unset by this code. That matches the single MJPEG stream entry registered below.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MpMjpegStream);
            }
            
            return service;
        };
        // The MJPEG stream asks for its size, frame rate and quality in its own request, so there
        // is nothing to write to the camera here.
        regInfo.SetDeviceParameters = (conParams, subParam) =>
        {
            return true;
        };
        b.RegisterDevType(regInfo);

        // Nested object initializer syntax (Capabilities = { ... }) assigns into the existing
        // Capabilities object rather than replacing it, as the separate assignment statements do
        // in the other methods.
        MediaStream_RegInfo streamInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Mp3dn2Guid), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.http, Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary, SupportedExtraParameters = new DeviceParameters[2], SupportedDeviceParameters = new DeviceParameters[2] } };
        b.RegisterMediaStreamInfo(streamInfo);
    }

    /// <summary>
    /// Registers a model with a PTZ controller whose MJPEG and H264 streams each use their own
    /// sub-stream provider type.
    /// </summary>
    private void RegisterMpXdn(IPluginHost b)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo
        { GetDiscoveryKit = () => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); }, DeviceTypeGuid = new Guid(MpXdnGuid) };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DeviceParamsSupport;
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            CameraService service = new CameraService(conParam, subParams) { PtzController = new CgiPtzController3(conParam.Address, conParam.Login, conParam.Password) };
            // Dispatch runs on the first sub-stream only. MJPEG and H264 are the two formats with
            // a branch; any other format leaves Primary unset here.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MjpegCameraSubStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(H264CameraSubStream);
            }
            return service;
        };
        regInfo.SetDeviceParameters = (conParams, subParam) =>
        {
            if (subParam.StreamFormat == VideoStreamFormats.MJPEG)
            {
                MjpegCameraSubStream.SetCameraSettings(conParams, subParam);
            }
            else if (subParam.StreamFormat == VideoStreamFormats.H264)
            {
                H264CameraSubStream.SetCameraSettings(conParams, subParam);
            }
            return true;
        };
        b.RegisterDevType(regInfo);

        // Unlike the other models, H264 here is registered with the HTTP connection type, like
        // MJPEG. These entries list ConnCfg, SubStreams and Video in the extra parameters and
        // leave SupportedDeviceParameters as MediaStream_RegInfo initializes it.
        MediaStream_RegInfo streamInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(MpXdnGuid), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.http, Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary, SupportedExtraParameters = new DeviceParameters[2] { DeviceParameters.ConnCfg | DeviceParameters.SubStreams | DeviceParameters.Video, DeviceParameters.General } } };
        b.RegisterMediaStreamInfo(streamInfo);

        streamInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(MpXdnGuid), StreamFormat = VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.http, Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary, SupportedExtraParameters = new DeviceParameters[2] { DeviceParameters.ConnCfg | DeviceParameters.SubStreams | DeviceParameters.Video, DeviceParameters.General } } };
        b.RegisterMediaStreamInfo(streamInfo);
    }

    /// <summary>
    /// Line for line the same as RegisterL9210Pha except for the Guid, so a change in shared
    /// behaviour has to be made in both methods.
    /// </summary>
    private void RegisterT9000A(IPluginHost b)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        regInfo.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); };
        regInfo.DeviceTypeGuid = new Guid(T9000AGuid);
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DeviceParamsSupport;
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            CameraService service = new CameraService(conParam, subParams);
            service.PtzController = new CgiPtzController3(conParam.Address, conParam.Login, conParam.Password);
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MjpegStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(VivotekRtspProvider);
            }
            return service;
        };
        regInfo.SetDeviceParameters = (conParams, subParam) =>
        {
            if (subParam.StreamFormat == VideoStreamFormats.MJPEG)
            {
                MjpegStream.SetCameraSettings(conParams, subParam);
            }
            else if (subParam.StreamFormat == VideoStreamFormats.MPEG4)
            {
                VivotekRtspProvider.SetCameraSettings(conParams, subParam);
            }
            return true;
        };
        b.RegisterDevType(regInfo);

        MediaStream_RegInfo mjpegStream = new MediaStream_RegInfo();
        mjpegStream.DeviceTypeGuid = new Guid(T9000AGuid);
        mjpegStream.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStream.ConnectionType = NetworkConnectionTypes.http;
        mjpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        mjpegStream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStream.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.ConnCfg | DeviceParameters.SubStreams, DeviceParameters.General };
        b.RegisterMediaStreamInfo(mjpegStream);

        MediaStream_RegInfo mpeg4Stream = new MediaStream_RegInfo();
        mpeg4Stream.DeviceTypeGuid = new Guid(T9000AGuid);
        mpeg4Stream.StreamFormat = VideoStreamFormats.MPEG4;
        mpeg4Stream.ConnectionType = NetworkConnectionTypes.Rtsp;
        mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        mpeg4Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mpeg4Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.ConnCfg | DeviceParameters.SubStreams, DeviceParameters.General };
        b.RegisterMediaStreamInfo(mpeg4Stream);
    }

    /// <summary>
    /// This model gets HasMediaStreams without DeviceParamsSupport and no PtzController, yet a
    /// SetDeviceParameters callback is still assigned for its MJPEG and H264 providers.
    /// </summary>
    private void RegisterCxm(IPluginHost b)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        regInfo.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); };
        regInfo.DeviceTypeGuid = new Guid(CxmGuid);
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams;
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            CameraService service = new CameraService(conParam, subParams);
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(GnzStreamProvider);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                // H264 serves the main, extra and motion-detection streams from one driver type.
                // The H264 stream entry below offers the same three stream types, so the two must
                // be changed together.
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(CxmFormat3Driver);
                service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(CxmFormat3Driver);
                service.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(CxmFormat3Driver);
            }
            return service;
        };
        regInfo.SetDeviceParameters = (conParams, subParam) =>
        {
            if (subParam.StreamFormat == VideoStreamFormats.MJPEG)
            {
                GnzStreamProvider.SetCameraSettings(conParams, subParam);
            }
            else if (subParam.StreamFormat == VideoStreamFormats.H264)
            {
                CxmFormat3Driver.SetCameraSettings(conParams, subParam);
            }
            return true;
        };
        b.RegisterDevType(regInfo);

        MediaStream_RegInfo streamInfo = new MediaStream_RegInfo();
        streamInfo.DeviceTypeGuid = new Guid(CxmGuid);
        // The MJPEG entry offers only the Primary stream, since the factory sets only Primary for
        // MJPEG.
        streamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        streamInfo.ConnectionType = NetworkConnectionTypes.http;
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(streamInfo);

        streamInfo = new MediaStream_RegInfo();
        streamInfo.DeviceTypeGuid = new Guid(CxmGuid);
        streamInfo.StreamFormat = VideoStreamFormats.H264;
        streamInfo.ConnectionType = NetworkConnectionTypes.Rtsp;
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream | ChannelStreamTypes.ExtraStream;
        streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(streamInfo);
    }

    /// <summary>
    /// Registers a model with three formats and a PTZ controller. Its motion-detection stream
    /// always uses TcpMotionFrameProvider, whatever format the video stream uses.
    /// </summary>
    private void RegisterNhYCsD100ve(IPluginHost b)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo
        { GetDiscoveryKit = () => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); }, DeviceTypeGuid = new Guid(NhYCsD100veGuid) };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DeviceParamsSupport;
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            CameraService service = new CameraService(conParam, subParams);
            service.PtzController = new CgiPtzController3(conParam.Address, conParam.Login, conParam.Password);
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                // MJPEG has no ExtraStream provider. This matches its stream entry, which offers
                // only Primary and MdStream.
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MjpegCameraProvider2);
                service.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(TcpMotionFrameProvider);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(Mpeg4CameraProvider);
                service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(Mpeg4CameraProvider);
                service.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(TcpMotionFrameProvider);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(H264CameraProvider);
                service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(H264CameraProvider);
                service.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(TcpMotionFrameProvider);
            }
            return service;
        };
        // The three branches match the three provider types used by the factory. The motion
        // provider has no settings step here; only the video provider's SetCameraSettings is
        // called.
        regInfo.SetDeviceParameters = (conParams, subParam) =>
        {
            if (subParam.StreamFormat == VideoStreamFormats.MJPEG)
            {
                MjpegCameraProvider2.SetCameraSettings(conParams, subParam);
            }
            else if (subParam.StreamFormat == VideoStreamFormats.MPEG4)
            {
                Mpeg4CameraProvider.SetCameraSettings(conParams, subParam);
            }
            else if (subParam.StreamFormat == VideoStreamFormats.H264)
            {
                H264CameraProvider.SetCameraSettings(conParams, subParam);
            }
            return true;
        };
        b.RegisterDevType(regInfo);

        // Three entries follow: MJPEG over HTTP with Primary and MdStream, then MPEG4 and H264
        // over RTSP with Primary, MdStream and ExtraStream. They mirror the stream types the
        // factory fills for each format.
        MediaStream_RegInfo streamInfo = new MediaStream_RegInfo();
        streamInfo.DeviceTypeGuid = new Guid(NhYCsD100veGuid);
        streamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        streamInfo.ConnectionType = NetworkConnectionTypes.http;
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream;
        streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2] { DeviceParameters.ConnCfg | DeviceParameters.SubStreams | DeviceParameters.Video, DeviceParameters.General };
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(streamInfo);

        streamInfo = new MediaStream_RegInfo();
        streamInfo.DeviceTypeGuid = new Guid(NhYCsD100veGuid);
        streamInfo.StreamFormat = VideoStreamFormats.MPEG4;
        streamInfo.ConnectionType = NetworkConnectionTypes.Rtsp;
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream | ChannelStreamTypes.ExtraStream;
        streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2] { DeviceParameters.ConnCfg | DeviceParameters.SubStreams | DeviceParameters.Video, DeviceParameters.General };
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(streamInfo);

        streamInfo = new MediaStream_RegInfo();
        streamInfo.DeviceTypeGuid = new Guid(NhYCsD100veGuid);
        streamInfo.StreamFormat = VideoStreamFormats.H264;
        streamInfo.ConnectionType = NetworkConnectionTypes.Rtsp;
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream | ChannelStreamTypes.ExtraStream;
        streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2] { DeviceParameters.ConnCfg | DeviceParameters.SubStreams | DeviceParameters.Video, DeviceParameters.General };
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(streamInfo);
    }

    /// <summary>
    /// Registers a model with a PTZ controller and a single MPEG4 stream, handled by
    /// CgiCameraStream.
    /// </summary>
    private void RegisterPt304lYh305(IPluginHost b)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo
        { GetDiscoveryKit = () => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); }, DeviceTypeGuid = new Guid(Pt304lYh305Guid) };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DeviceParamsSupport;
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            CameraService service = new CameraService(conParam, subParams) { PtzController = new CgiPtzController3(conParam.Address, conParam.Login, conParam.Password) };
            // MPEG4 is the only format with a provider. A first sub-stream in any other format
            // gets a service with a PTZ controller but no Primary provider from this code.
            if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(CgiCameraStream);
            }
            return service;
        };
        regInfo.SetDeviceParameters = (conParams, subParam) =>
        {
            if (subParam.StreamFormat == VideoStreamFormats.MPEG4)
            {
                CgiCameraStream.SetCameraSettings(conParams, subParam);
            }
            return true;
        };
        b.RegisterDevType(regInfo);

        MediaStream_RegInfo mpeg4Stream = new MediaStream_RegInfo();
        mpeg4Stream.DeviceTypeGuid = new Guid(Pt304lYh305Guid);
        mpeg4Stream.StreamFormat = VideoStreamFormats.MPEG4;
        mpeg4Stream.ConnectionType = NetworkConnectionTypes.Rtsp;
        mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        mpeg4Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        // Unlike the L9210Pha and T9000A entries, the first element here also includes the Video
        // flag alongside ConnCfg and SubStreams.
        mpeg4Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.ConnCfg | DeviceParameters.SubStreams | DeviceParameters.Video, DeviceParameters.General };
        b.RegisterMediaStreamInfo(mpeg4Stream);
    }
}
