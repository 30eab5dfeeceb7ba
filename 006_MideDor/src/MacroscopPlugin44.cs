/*
 * Declares the plugin entry point that the host initializes to register one device type with its
 * discovery tools, camera service factory and stream descriptions. The static constructor fills a
 * GUID-to-model-name table and registers each model with the device type registry before any
 * instance is used. Initialize then builds the device registration from that table and registers
 * it, followed by H264 and MJPEG stream descriptions over RTSP/RTP with SSL and an H265 one routed
 * through a separate registrar. Discovery tools and camera services are built lazily by lambdas
 * the host calls later.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;

/// <summary>Описатель плагина.</summary>
public class MacroscopPlugin44: IPlugin
{
    #region Private Members

    private const string BrandName = "Kedacom";
    private const string BrandEngName = "Macroscop";

    private const string Devtype = "A608C127-1E8C-4F53-A012-C4FDAFAB4ADD";

    /// <summary>
    /// Holds one entry, keyed by the Devtype GUID; RegisterSelvetraNVRDev looks its model name up
    /// by that key, so the key must be added in the static constructor.
    /// </summary>
    private static readonly Dictionary<Guid, string> DevTypeGuidModelNames;
    private static readonly Regex _brandReplayer;
    private static readonly Regex _vendorVerificator;
    #endregion

    #region Standard Plugin Constructor

    /// <summary>Статическая инициализация.</summary>
    static MacroscopPlugin44()
    {
        DevTypeGuidModelNames = new Dictionary<Guid, string>();
        // Matches the brand name anywhere in a discovered device string, ignoring case.
        _brandReplayer = new Regex(BrandName, RegexOptions.IgnoreCase);
        // Matches "IPC" followed by one or more digits in any case, such as "ipc1234" inside a
        // model string.
        _vendorVerificator = new Regex("IPC\\d+", RegexOptions.IgnoreCase);
        DevTypeGuidModelNames.Add(new Guid(Devtype), "IPC-Series");

        // Every model in the table is announced to the registry once, when the type is first used.
        foreach (var devTypeGuid in DevTypeGuidModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(devTypeGuid, DevTypeGuidModelNames[devTypeGuid]);
        }
    }
    #endregion

    #region IPlugin Members

    /// <summary>Получение глобального уникального идентификатора плагина.</summary>
    public Guid Id => new Guid("52CCC86F-097E-4029-94D3-9DBE736CA33D");

    /// <summary>Вендор.</summary>
    public string Name => BrandName;

    /// <summary>Получает строковое название типа плагина.</summary>
    public string VendorName => BrandEngName;

    /// <summary>Инициализация устройства.</summary>
    /// <param name="host"></param>
    public void Initialize(IPluginHost host)
    {
        RegisterSelvetraNVRDev(host);
    }

    #endregion

    /// <summary>
    /// The device GUID is parsed from the same constant used as the dictionary key, so the
    /// model-name lookup below always finds its entry.
    /// </summary>
    private static void RegisterSelvetraNVRDev(IPluginHost host)
    {

        Guid devTypeGuid = new Guid(Devtype);

        DevType_RegInfo regInfoNVR = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            DevTypeModelName = DevTypeGuidModelNames[devTypeGuid],
            DevTypeBrandName = BrandName,
            GetDiscoveryKit = () =>
            {
                // A new kit is built on each call of GetDiscoveryKit, pairing each finder with its
                // own verificator; both verificators share the same two static regexes.
                DiscoveryKit discoveryKit = new DiscoveryKit();
                discoveryKit.AuthInformation = new NetworkCredential("admin", "admin");

                OnvifDeviceFinder onvifDeviceFinder = new OnvifDeviceFinder();
                // The ONVIF pair uses RegexVerificationFlags.CheckAll, while the second pair below
                // passes the default flag value.
                OnvifDeviceVerificator brandReplayer = new OnvifDeviceVerificator(_brandReplayer,_vendorVerificator, RegexVerificationFlags.CheckAll);
                discoveryKit.AddTools(onvifDeviceFinder, brandReplayer);

                PowertoneDeviceFinder powertoneDeviceFinder = new PowertoneDeviceFinder();
                PowertoneDeviceVerificator vendorVerificator = new PowertoneDeviceVerificator(_brandReplayer, _vendorVerificator, default(RegexVerificationFlags));
                discoveryKit.AddTools(powertoneDeviceFinder, vendorVerificator);
                return discoveryKit;
            }

        };

        //We can not detect ptz state for all devices/channels, so we think, that all cams may be ptz cams.
        regInfoNVR.Capabilities =
            DevType_Capabilities.HasVideo |
            DevType_Capabilities.PtzCam |
            DevType_Capabilities.HasSoundDevices |
            DevType_Capabilities.PTZCamWithoutConfig;

        // Only normal speed is offered for archive playback.
        regInfoNVR.ArchivePlaybackSpeeds = new double[]{1};
        regInfoNVR.StorageType = DeviceStorageType.Network;

        // A single port descriptor, the catalog default, is exposed.
        regInfoNVR.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> 
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };


        // Unlike a format-dependent mapping, every video stream type here gets a fixed class
        // regardless of substream format.
        regInfoNVR.GetCameraService = (conParams, subStreamParams) =>
        {
            CameraService streamFactory = new CameraService(conParams, subStreamParams);
            streamFactory.ArchiveSourceProvider = new KedacomPtzControl(conParams);
            streamFactory.AlarmSource = new DigitalOutputsAdapter2(conParams, null);
            streamFactory.ArchiveFragmentsProvider = new ArchiveFragmentsProvider2(conParams, null);
            // OuterCamStream0, Primary and ExtraStream use the RTSP provider that picks its path
            // by main or secondary stream type, while OuterCamStream1 and OuterCamStream2 use
            // other stream classes.
            streamFactory.StreamClasses[ChannelStreamTypes.OuterCamStream0] = typeof(MacroscopMediaStream);
            streamFactory.StreamClasses[ChannelStreamTypes.Primary] = typeof(MacroscopMediaStream);
            streamFactory.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MacroscopMediaStream);
            streamFactory.StreamClasses[ChannelStreamTypes.OuterCamStream1] = typeof(OnvifLiveStream);
            streamFactory.StreamClasses[ChannelStreamTypes.OuterCamStream2] = typeof(KedacomArchiveStream);

            // Aux and SubAux are mapped only when exactly two substream parameters are given;
            // otherwise they stay unmapped even though the stream descriptions advertise them.
            if (subStreamParams.Length == 2)
            {
                streamFactory.StreamClasses[ChannelStreamTypes.Aux] = typeof(MacroscopMediaStream);
                streamFactory.StreamClasses[ChannelStreamTypes.SubAux] = typeof(MacroscopMediaStream);
            }

            return streamFactory;
        };

        // The stream descriptions below take their GUID from regInfoNVR, so they stay tied to this
        // device type.
        host.RegisterDevType(regInfoNVR);

        //Register the list of supported streams
        MediaStream_RegInfo mStreamRegInfo264 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = regInfoNVR.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RtspRtpSsl,
        };
        // The same seven stream types are advertised for H264, MJPEG and H265.
        mStreamRegInfo264.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary |
            ChannelStreamTypes.Aux |
            ChannelStreamTypes.ExtraStream |
            ChannelStreamTypes.SubAux |
            ChannelStreamTypes.OuterCamStream0 |
            ChannelStreamTypes.OuterCamStream1 |
            ChannelStreamTypes.OuterCamStream2;

        host.RegisterMediaStreamInfo(mStreamRegInfo264);

        //Register the list of supported streams
        MediaStream_RegInfo mStreamRegInfoMjpeg = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = regInfoNVR.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.RtspRtpSsl,
        };
        mStreamRegInfoMjpeg.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary |
            ChannelStreamTypes.Aux |
            ChannelStreamTypes.ExtraStream |
            ChannelStreamTypes.SubAux |
            ChannelStreamTypes.OuterCamStream0 |
            ChannelStreamTypes.OuterCamStream1 |
            ChannelStreamTypes.OuterCamStream2;

        host.RegisterMediaStreamInfo(mStreamRegInfoMjpeg);

        //Register the list of supported streams
        MediaStream_RegInfo mStreamRegInfo265 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = regInfoNVR.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.RtspRtpSsl,
        };
        mStreamRegInfo265.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary |
            ChannelStreamTypes.Aux |
            ChannelStreamTypes.ExtraStream |
            ChannelStreamTypes.SubAux |
            ChannelStreamTypes.OuterCamStream0 |
            ChannelStreamTypes.OuterCamStream1 |
            ChannelStreamTypes.OuterCamStream2;

        // Unlike the H264 and MJPEG descriptions, H265 is not passed to
        // host.RegisterMediaStreamInfo directly but to MediaStreamRegistrar.RegisterIfKnownFormat.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, mStreamRegInfo265);
    }
}
