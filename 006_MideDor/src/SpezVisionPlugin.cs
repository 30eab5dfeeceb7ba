/*
 * Registers a set of IP camera model groups with a plugin host. A static constructor builds the
 * GUID-to-model-name table and records each entry in DeviceTypeRegistry, and Initialize then calls
 * one registration method per model group. Each registration method fills a DevType_RegInfo with
 * the GUID, the model name looked up from that table, the brand, capability flags, optional port
 * descriptors and sound codec, and a GetCameraService factory. That factory maps channel stream
 * slots to stream handler types depending on how many sub-stream parameter sets it is given. After
 * the device type, the method registers one MediaStream_RegInfo per supported video format,
 * declaring the connection protocol and the slots it can serve. Three groups get discovery kits
 * from private factory methods that pair a device finder with a verificator driven by the instance
 * regex fields, and one group builds an ONVIF kit inline.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.OutputSoundCodecs;
using MideDor.DevCon.iTech.Models.iTech_IPe_PTZ.Detection;
using iTech_IPe_PTZ_DetectionSubStream = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream;
using SvpVideoStream = DefaultSubStream;
using SpezVision_SVP_DetectionSubStream = DefaultSubStream;
using SecondaryStream2 = DefaultSubStream;
using SviX5xxVideoStream = DefaultSubStream;
using PrimaryVideoStream = BrickcomMediaPlayerStream;
using SpezVision_SVI_912_DetectionSubStream = BrickcomMediaPlayerStream;
using SVI642MAlarmSubStream = OnvifLiveStream;
using BroadcastDeviceFinder5 = UpnpFinder;
using DefaultDeviceVerificator = MatchingVerificator;

public class SpezVisionPlugin : IPlugin
{
    /// <summary>
    /// Passed only to the SVP group's G.711 output codec; the X5xx group's codec uses a different,
    /// single-argument constructor.
    /// </summary>
    private const int SoundBufferSize = 1024;

    /// <summary>
    /// Each type-id string is parsed with new Guid(...) wherever it is used, so it must stay in a
    /// valid GUID format, or the static constructor throws during type initialization and the
    /// plugin type becomes unusable.
    /// </summary>
    public const string Svi101TypeId = "3E8DE3DC-A71B-4E13-9B31-22B5DA220D18";
    public const string Svi11xTypeId = "3287A94C-09EA-45FC-A825-E03BC9B858B3";
    public const string Svi61xTypeId = "4A782694-8C85-45C5-ABA6-695F1A73559E";
    public const string SvpTypeId = "726B385F-1DED-4AC5-B2DA-B79E82051813";
    public const string Svi912TypeId = "45987DA7-2E87-48AC-BDB2-694F667F9A8B";
    public const string SviX4xxTypeId = "C432A2CC-BF25-4B40-A29E-DBA2596F9411";
    public const string SviX5xxTypeId = "DA7DACFF-1420-4952-AD6D-E10AF95445F3";
    /// <summary>
    /// Serves both as the plugin Name and as DevTypeBrandName for every registered group.
    /// </summary>
    public const string BrandName = "SpezVision";

    /// <summary>
    /// Filled once in the static constructor; every Register method reads its model name from here
    /// by GUID, so a type id that is registered but missing from this table raises
    /// KeyNotFoundException inside Initialize.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByTypeId;

    public Guid Id
    {
        // A fresh Guid is built on each read, but always from the same literal, so comparisons by
        // value stay stable across calls.
        get { return new Guid("E49ABA88-22C1-4A2F-A57E-B69A6F68C024"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Vendor
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// Runs once, before the first instance is created or any static member is touched, so the
    /// table is complete by the time Initialize runs. Dictionary.Add throws ArgumentException on a
    /// duplicate key, so two groups sharing a type id would fail type initialization rather than
    /// silently overwrite a name.
    /// </summary>
    static SpezVisionPlugin()
    {
        ModelNamesByTypeId = new Dictionary<Guid, string>();
        ModelNamesByTypeId.Add(new Guid(Svi101TypeId), "SVI-101, 202, 402, 602(P/ICR)");
        ModelNamesByTypeId.Add(new Guid(Svi11xTypeId), "SVI-11x(W, WP), 311, 41x");
        ModelNamesByTypeId.Add(new Guid(Svi61xTypeId), "SVI-61x(N), 62x(M), 63x(B)");
        ModelNamesByTypeId.Add(new Guid(SvpTypeId), "SVP-11x, 21x, 41xx");
        ModelNamesByTypeId.Add(new Guid(Svi912TypeId), "SVI-912");
        ModelNamesByTypeId.Add(new Guid(SviX4xxTypeId), "SVI-x4xx, SVIP-x2x,SVIP-x3x");
        ModelNamesByTypeId.Add(new Guid(SviX5xxTypeId), "SVI-x5/6/7/8xx");

        // Reads values by key while enumerating the keys; the dictionary is not modified inside
        // the loop, which would otherwise throw InvalidOperationException.
        foreach (Guid deviceTypeGuid in ModelNamesByTypeId.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeGuid, ModelNamesByTypeId[deviceTypeGuid]);
        }
    }

    /// <summary>
    /// Calls the seven group registrations in a fixed order. Each one registers its device type
    /// before that type's media stream descriptions, and all of them are keyed by the same GUID.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        RegisterSvi101(host);
        RegisterSvi11x(host);
        RegisterSvi61x(host);
        RegisterSvp(host);
        RegisterSvi912(host);
        RegisterSviX4xx(host);
        RegisterSviX5xx(host);
    }

    /// <summary>
    /// The only group whose streams connect over HTTP rather than RTSP, and the only device type
    /// that also supplies SetDeviceParameters.
    /// </summary>
    private void RegisterSvi101(IPluginHost b)
    {
        var devType = new DevType_RegInfo();

        // The lambda builds a new kit on each call. The case-insensitive pattern accepts the brand
        // with optional spaces and an optional hyphen between its two halves, for example the two
        // words joined, hyphenated, or separated by spaces.
        devType.GetDiscoveryKit = () =>
        {
            return new OnvifDiscoveryKit(new Regex("Spez\\s*-?\\s*Vision", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
        };

        devType.DeviceTypeGuid = new Guid(Svi101TypeId);

        devType.DevTypeModelName = ModelNamesByTypeId[devType.DeviceTypeGuid];

        devType.DevTypeBrandName = BrandName;

        devType.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.Audio;

        devType.GetCameraService = new GetCameraServiceDelegate((connectionParameters, subStreamParameters) =>
        {
            var cameraService = new CameraService(connectionParameters, subStreamParameters);

            // The audio provider serves PrimarySecondary and ExtraArchiveStream whatever the video
            // format, so these two slots are set before the format switch, which never overwrites
            // them.
            cameraService.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(AudioStreamProvider4);
            cameraService.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(AudioStreamProvider4);

            // Reads the first parameter set unconditionally, so an empty array throws
            // IndexOutOfRangeException. A format other than MJPEG, MPEG4 or H264 leaves Primary
            // and MdStream unmapped.
            switch (subStreamParameters[0].StreamFormat)
            {
                case VideoStreamFormats.MJPEG:
                    cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(MjpegCameraSource);
                    cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(MjpegCameraSource);
                    break;

                case VideoStreamFormats.MPEG4:
                    cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(VideoStreamProvider);
                    cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(VideoStreamProvider);
                    break;

                case VideoStreamFormats.H264:
                    cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(H264CameraSource);
                    cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(H264CameraSource);
                    break;
            }


            // Only an array of exactly two entries maps a second set, so a single entry leaves
            // ExtraStream unmapped. Because this switch runs after the first, MdStream follows the
            // second stream's format: for [H264, MJPEG], Primary is H264CameraSource, while
            // ExtraStream and MdStream are MjpegCameraSource.
            if (subStreamParameters.Length == 2)
            {
                switch (subStreamParameters[1].StreamFormat)
                {
                    case VideoStreamFormats.MJPEG:
                        cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(MjpegCameraSource);
                        cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(MjpegCameraSource);
                        break;

                    case VideoStreamFormats.MPEG4:
                        cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(VideoStreamProvider);
                        cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(VideoStreamProvider);
                        break;

                    case VideoStreamFormats.H264:
                        cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(H264CameraSource);
                        cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(H264CameraSource);
                        break;
                }
            }

            return cameraService;
        });

        // Receives a single parameter set rather than the array and forwards it to the static
        // SetCameraSettings of the handler that matches its format. Any other format is skipped,
        // and the delegate returns true in every case.
        devType.SetDeviceParameters = (connectionParameters, subStreamParameters) =>
        {
            if (subStreamParameters.StreamFormat == VideoStreamFormats.MJPEG)
            {
                MjpegCameraSource.SetCameraSettings(connectionParameters, subStreamParameters);
            }
            else if (subStreamParameters.StreamFormat == VideoStreamFormats.MPEG4)
            {
                VideoStreamProvider.SetCameraSettings(connectionParameters, subStreamParameters);
            }
            else if (subStreamParameters.StreamFormat == VideoStreamFormats.H264)
            {
                H264CameraSource.SetCameraSettings(connectionParameters, subStreamParameters);
            }

            return true;
        };

        // The device type is registered before the three stream descriptions that carry the same
        // GUID.
        b.RegisterDevType(devType);

        // Three descriptions follow, one per format, identical except for StreamFormat. Each
        // advertises all five slots that the camera service factory can map, including MdStream.
        var mjpegStream = new MediaStream_RegInfo();
        mjpegStream.DeviceTypeGuid = new Guid(Svi101TypeId);
        mjpegStream.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStream.ConnectionType = NetworkConnectionTypes.HTTP;

        mjpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                                        ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream |
                                                        ChannelStreamTypes.MdStream;

        mjpegStream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];

        mjpegStream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2]
        {
            DeviceParameters.CameraSettings,
            DeviceParameters.CameraSettings
        };

        b.RegisterMediaStreamInfo(mjpegStream);

        var mpeg4Stream = new MediaStream_RegInfo();
        mpeg4Stream.DeviceTypeGuid = new Guid(Svi101TypeId);
        mpeg4Stream.StreamFormat = VideoStreamFormats.MPEG4;
        mpeg4Stream.ConnectionType = NetworkConnectionTypes.HTTP;

        mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                                        ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream |
                                                        ChannelStreamTypes.MdStream;

        mpeg4Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];

        mpeg4Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2]
        {
            DeviceParameters.CameraSettings,
            DeviceParameters.CameraSettings
        };

        b.RegisterMediaStreamInfo(mpeg4Stream);

        var h264Stream = new MediaStream_RegInfo();
        h264Stream.DeviceTypeGuid = new Guid(Svi101TypeId);
        h264Stream.StreamFormat = VideoStreamFormats.H264;
        h264Stream.ConnectionType = NetworkConnectionTypes.HTTP;

        h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                                       ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream |
                                                       ChannelStreamTypes.MdStream;

        h264Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];

        h264Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2]
        {
            DeviceParameters.CameraSettings,
            DeviceParameters.CameraSettings
        };

        b.RegisterMediaStreamInfo(h264Stream);
    }

    /// <summary>
    /// Sets no GetDiscoveryKit, unlike four other groups. It exposes the default external port and
    /// adds DigitalOutputs to its capabilities.
    /// </summary>
    private void RegisterSvi11x(IPluginHost b)
    {
        var devType = new DevType_RegInfo();

        devType.DeviceTypeGuid = new Guid(Svi11xTypeId);

        devType.DevTypeModelName = ModelNamesByTypeId[devType.DeviceTypeGuid];

        devType.DevTypeBrandName = BrandName;

        devType.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.Audio |
                               DevType_Capabilities.DigitalOutputs;

        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor,
        };

        // Every mapped slot uses the same media player stream type. With one parameter set only
        // Primary, PrimarySecondary and MdStream are mapped, and a second set adds ExtraStream and
        // ExtraArchiveStream.
        devType.GetCameraService = new GetCameraServiceDelegate((connectionParameters, subStreamParameters) =>
        {
            var cameraService = new CameraService(connectionParameters, subStreamParameters);
            cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(BrickcomMediaPlayerStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(BrickcomMediaPlayerStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(BrickcomMediaPlayerStream);

            if (subStreamParameters.Length == 2)
            {
                cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(BrickcomMediaPlayerStream);
                cameraService.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(BrickcomMediaPlayerStream);
            }

            return cameraService;
        });

        b.RegisterDevType(devType);

        // The three RTSP descriptions differ only in format and declare the same four slots,
        // without MdStream.
        var mpeg4Stream = new MediaStream_RegInfo();
        mpeg4Stream.DeviceTypeGuid = new Guid(Svi11xTypeId);
        mpeg4Stream.StreamFormat = VideoStreamFormats.MPEG4;
        mpeg4Stream.ConnectionType = NetworkConnectionTypes.RTSP;
        mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                                        ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;

        b.RegisterMediaStreamInfo(mpeg4Stream);

        var h264Stream = new MediaStream_RegInfo();
        h264Stream.DeviceTypeGuid = new Guid(Svi11xTypeId);
        h264Stream.StreamFormat = VideoStreamFormats.H264;
        h264Stream.ConnectionType = NetworkConnectionTypes.RTSP;
        h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                                       ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;

        b.RegisterMediaStreamInfo(h264Stream);

        var mjpegStream = new MediaStream_RegInfo();
        mjpegStream.DeviceTypeGuid = new Guid(Svi11xTypeId);
        mjpegStream.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStream.ConnectionType = NetworkConnectionTypes.RTSP;
        mjpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                                        ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;

        b.RegisterMediaStreamInfo(mjpegStream);
    }

    /// <summary>
    /// Maps only Primary and MdStream, plus ExtraStream when a second parameter set is given;
    /// PrimarySecondary and ExtraArchiveStream are never mapped for this group.
    /// </summary>
    private void RegisterSvi61x(IPluginHost b)
    {
        var devType = new DevType_RegInfo();

        devType.DeviceTypeGuid = new Guid(Svi61xTypeId);

        devType.DevTypeModelName = ModelNamesByTypeId[devType.DeviceTypeGuid];

        devType.DevTypeBrandName = BrandName;

        devType.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.Audio |
                               DevType_Capabilities.DigitalOutputs;

        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor,
        };

        devType.GetCameraService = new GetCameraServiceDelegate((connectionParameters, subStreamParameters) =>
        {
            var cameraService = new CameraService(connectionParameters, subStreamParameters);

            cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(BrickcomMediaPlayerStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(BrickcomMediaPlayerStream);

            if (subStreamParameters.Length == 2)
            {
                cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(BrickcomMediaPlayerStream);
            }

            return cameraService;
        });

        b.RegisterDevType(devType);

        MediaStream_RegInfo mpeg4Stream = new MediaStream_RegInfo();

        mpeg4Stream.DeviceTypeGuid = new Guid(Svi61xTypeId);
        mpeg4Stream.StreamFormat = VideoStreamFormats.MPEG4;
        mpeg4Stream.ConnectionType = NetworkConnectionTypes.RTSP;
        mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;

        b.RegisterMediaStreamInfo(mpeg4Stream);

        MediaStream_RegInfo h264Stream = new MediaStream_RegInfo();

        h264Stream.DeviceTypeGuid = new Guid(Svi61xTypeId);
        h264Stream.StreamFormat = VideoStreamFormats.H264;
        h264Stream.ConnectionType = NetworkConnectionTypes.RTSP;
        // Only the H.264 description adds MdStream; the MPEG-4 and MJPEG ones declare just Primary
        // and ExtraStream.
        h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;

        b.RegisterMediaStreamInfo(h264Stream);

        var mjpegStream = new MediaStream_RegInfo();
        mjpegStream.DeviceTypeGuid = new Guid(Svi61xTypeId);
        mjpegStream.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStream.ConnectionType = NetworkConnectionTypes.RTSP;
        mjpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;

        b.RegisterMediaStreamInfo(mjpegStream);
    }

    /// <summary>
    /// Adds MotionDetection to the capabilities and registers a single H.264 RTSP format.
    /// </summary>
    private void RegisterSvi912(IPluginHost b)
    {
        var devType = new DevType_RegInfo();

        devType.DeviceTypeGuid = new Guid(Svi912TypeId);

        devType.DevTypeModelName = ModelNamesByTypeId[devType.DeviceTypeGuid];

        devType.DevTypeBrandName = BrandName;

        devType.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.Audio |
                               DevType_Capabilities.MotionDetection | DevType_Capabilities.DigitalOutputs;

        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor,
        };

        devType.GetCameraService = new GetCameraServiceDelegate((connectionParameters, subStreamParameters) =>
        {
            var cameraService = new CameraService(connectionParameters, subStreamParameters);
            // Through the using aliases at the top, the detection alias and PrimaryVideoStream
            // name the same media player type, so the detection and video slots share one handler
            // type here.
            cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(SpezVision_SVI_912_DetectionSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(PrimaryVideoStream);

            if (subStreamParameters.Length == 2)
            {
                cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(PrimaryVideoStream);
            }

            return cameraService;
        });

        b.RegisterDevType(devType);

        var h264Stream = new MediaStream_RegInfo();
        h264Stream.DeviceTypeGuid = new Guid(Svi912TypeId);
        h264Stream.StreamFormat = VideoStreamFormats.H264;
        h264Stream.ConnectionType = NetworkConnectionTypes.RTSP;
        h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;

        b.RegisterMediaStreamInfo(h264Stream);
    }

    /// <summary>
    /// Discovery comes from CreateSvpDiscoveryKit, assigned as a method group, so each call builds
    /// a new kit.
    /// </summary>
    private void RegisterSvp(IPluginHost b)
    {
        var devType = new DevType_RegInfo();

        devType.DeviceTypeGuid = new Guid(SvpTypeId);

        devType.GetDiscoveryKit = CreateSvpDiscoveryKit;

        devType.DevTypeModelName = ModelNamesByTypeId[devType.DeviceTypeGuid];

        devType.DevTypeBrandName = BrandName;

        devType.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.Audio |
                               DevType_Capabilities.DigitalOutputs;

        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor,
        };

        // The only codec here built with the two-argument constructor, passing 8000 and
        // SoundBufferSize.
        devType.SupportedOutputSoundCodec = new G711AOutputSoundCodec(8000, SoundBufferSize);

        devType.GetCameraService = new GetCameraServiceDelegate((connectionParameters, subStreamParameters) =>
        {
            var cameraService = new CameraService(connectionParameters, subStreamParameters);

            // Through the using aliases, the detection alias, SecondaryStream2 and SvpVideoStream
            // all resolve to DefaultSubStream, so the MdStream, Event and video slots receive the
            // same type and only the slot key differs. This is one of two groups that map an Event
            // slot.
            cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(SpezVision_SVP_DetectionSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.Event] = typeof(SecondaryStream2);
            cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(SvpVideoStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(SvpVideoStream);

            if (subStreamParameters.Length == 2)
            {
                cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(SvpVideoStream);
                cameraService.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(SvpVideoStream);
            }

            return cameraService;
        });

        b.RegisterDevType(devType);

        var h264Stream = new MediaStream_RegInfo();
        h264Stream.DeviceTypeGuid = new Guid(SvpTypeId);
        h264Stream.StreamFormat = VideoStreamFormats.H264;
        h264Stream.ConnectionType = NetworkConnectionTypes.RTSP;
        // H.264 declares all six slots the factory can map. The MJPEG description below omits
        // Primary and PrimarySecondary, so MJPEG is advertised only for ExtraStream,
        // ExtraArchiveStream, Event and MdStream.
        h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                                       ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream |
                                                       ChannelStreamTypes.Event | ChannelStreamTypes.MdStream;

        b.RegisterMediaStreamInfo(h264Stream);

        var mjpegStream = new MediaStream_RegInfo();
        mjpegStream.DeviceTypeGuid = new Guid(SvpTypeId);
        mjpegStream.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStream.ConnectionType = NetworkConnectionTypes.RTSP;
        mjpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream |
                                                        ChannelStreamTypes.Event | ChannelStreamTypes.MdStream;

        b.RegisterMediaStreamInfo(mjpegStream);
    }

    /// <summary>
    /// Declares DigitalInputs instead of DigitalOutputs and sets neither external port descriptors
    /// nor an output sound codec.
    /// </summary>
    private void RegisterSviX4xx(IPluginHost b)
    {
        var devType = new DevType_RegInfo();

        devType.DeviceTypeGuid = new Guid(SviX4xxTypeId);

        devType.GetDiscoveryKit = CreateSviX4xxDiscoveryKit;

        devType.DevTypeModelName = ModelNamesByTypeId[devType.DeviceTypeGuid];

        devType.DevTypeBrandName = BrandName;

        devType.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.Audio |
                               DevType_Capabilities.MotionDetection | DevType_Capabilities.DigitalInputs;

        devType.GetCameraService = new GetCameraServiceDelegate((connectionParameters, subStreamParameters) =>
        {
            var cameraService = new CameraService(connectionParameters, subStreamParameters);

            cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(PrimaryVideoStream);
            // SVI642MAlarmSubStream is an alias for OnvifLiveStream, which serves both the IO and
            // MdStream slots, while video uses the alias PrimaryVideoStream.
            cameraService.SubStreamTypes[ChannelStreamTypes.IO] = typeof(SVI642MAlarmSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(SVI642MAlarmSubStream);

            if (subStreamParameters.Length == 2)
            {
                cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(PrimaryVideoStream);
            }

            return cameraService;
        });

        b.RegisterDevType(devType);

        var h264Stream = new MediaStream_RegInfo();
        h264Stream.DeviceTypeGuid = new Guid(SviX4xxTypeId);
        h264Stream.StreamFormat = VideoStreamFormats.H264;
        h264Stream.ConnectionType = NetworkConnectionTypes.RTSP;
        // A single H.264 description covers all four slots the factory maps, including IO.
        h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                                       ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;

        b.RegisterMediaStreamInfo(h264Stream);
    }

    /// <summary>
    /// Has the widest capability set of all groups: the only one with PTZ, and the only one with
    /// both digital inputs and outputs alongside motion detection and audio.
    /// </summary>
    private void RegisterSviX5xx(IPluginHost b)
    {
        var devType = new DevType_RegInfo();

        devType.DeviceTypeGuid = new Guid(SviX5xxTypeId);

        devType.GetDiscoveryKit = CreateSviX5xxDiscoveryKit;

        devType.DevTypeModelName = ModelNamesByTypeId[devType.DeviceTypeGuid];

        devType.DevTypeBrandName = BrandName;

        devType.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.Audio |
                               DevType_Capabilities.PTZ | DevType_Capabilities.MotionDetection |
                               DevType_Capabilities.DigitalInputs | DevType_Capabilities.DigitalOutputs;

        // Besides the default port, the port declared by CaldabexPlugin is exposed; its detection
        // handler is taken from the iTech model namespace.
        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            CaldabexAlertPlugin.CaldabexPortDescriptor,
        };

        // Built with the single-argument constructor and 320, not with SoundBufferSize.
        devType.SupportedOutputSoundCodec = new G711AOutputSoundCodec(320);

        devType.GetCameraService = new GetCameraServiceDelegate((connectionParameters, subStreamParameters) =>
        {
            var cameraService = new CameraService(connectionParameters, subStreamParameters);

            // One detection type, reached through the alias declared at the top, handles MdStream,
            // IO and Event together. All four video slots use SviX5xxVideoStream, which is an
            // alias for DefaultSubStream.
            cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(iTech_IPe_PTZ_DetectionSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.IO] = typeof(iTech_IPe_PTZ_DetectionSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.Event] = typeof(iTech_IPe_PTZ_DetectionSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(SviX5xxVideoStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(SviX5xxVideoStream);

            if (subStreamParameters.Length == 2)
            {
                cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(SviX5xxVideoStream);
                cameraService.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(SviX5xxVideoStream);
            }

            return cameraService;
        });

        b.RegisterDevType(devType);

        var h264Stream = new MediaStream_RegInfo();
        // Reuses the GUID already parsed into devType instead of parsing the constant again; both
        // give the same value.
        h264Stream.DeviceTypeGuid = devType.DeviceTypeGuid;
        h264Stream.StreamFormat = VideoStreamFormats.H264;
        h264Stream.ConnectionType = NetworkConnectionTypes.RTSP;
        h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                                       ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.Event |
                                                       ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;

        b.RegisterMediaStreamInfo(h264Stream);

        // The H.265 description declares the same six slots as H.264. It is handed, with the host,
        // to MediaStreamRegistrar.RegisterIfKnownFormat instead of going straight to
        // b.RegisterMediaStreamInfo.
        var h265Stream = new MediaStream_RegInfo();
        h265Stream.DeviceTypeGuid = devType.DeviceTypeGuid;
        h265Stream.StreamFormat = VideoStreamFormats.H265;
        h265Stream.ConnectionType = NetworkConnectionTypes.RTSP;
        h265Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                                       ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.Event |
                                                       ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;

        MediaStreamRegistrar.RegisterIfKnownFormat(b, h265Stream);
    }

    /// <summary>
    /// These are instance fields, built once per plugin instance and passed to every kit the
    /// discovery factories below create.
    /// </summary>
    private readonly Regex SpezVisionVendorRegex = new Regex("spezvision", RegexOptions.IgnoreCase);
    /// <summary>
    /// Case-insensitive; requires the literal prefix, then one of six two-digit codes, then a
    /// trailing x. For example, "svi-x54x" and "SVI-X82X" match, but "svi-x53x" does not.
    /// </summary>
    private readonly Regex SviX5xxModelRegex = new Regex("svi-x(52|54|62|55|72|82)x", RegexOptions.IgnoreCase);
    /// <summary>
    /// The only one of these patterns without IgnoreCase, so it matches only the exact casing.
    /// </summary>
    private readonly Regex IpcModelRegex = new Regex("IPC-model");
    /// <summary>
    /// Matches either alternative in any casing.
    /// </summary>
    private readonly Regex SvpModelRegex = new Regex("SV-PLUS|QH-IPC", RegexOptions.IgnoreCase);

    /// <summary>
    /// Pairs an ONVIF finder with a regex verificator that receives the vendor pattern and the
    /// model pattern, and attaches a fixed NetworkCredential as the kit's AuthInformation.
    /// </summary>
    private DiscoveryKit CreateSviX5xxDiscoveryKit()
    {
        DiscoveryKit discoveryKit = new DiscoveryKit();
        discoveryKit.AddTools(new OnvifDeviceFinder(), new RegexVerificator(SpezVisionVendorRegex, SviX5xxModelRegex, RegexVerificationFlags.None));
        discoveryKit.AuthInformation = new NetworkCredential("admin", "");

        return discoveryKit;
    }

    /// <summary>
    /// Passes the same case-sensitive pattern as both verificator arguments, and is the only kit to
    /// use RegexVerificationFlags.NotAnchor. Its credential pair differs from those of the other
    /// two kits.
    /// </summary>
    private DiscoveryKit CreateSviX4xxDiscoveryKit()
    {
        DiscoveryKit discoveryKit = new DiscoveryKit();
        discoveryKit.AddTools(new OnvifDeviceFinder(), new RegexVerificator(IpcModelRegex, IpcModelRegex, RegexVerificationFlags.NotAnchor));
        discoveryKit.AuthInformation = new NetworkCredential("admin", "123456");

        return discoveryKit;
    }

    /// <summary>
    /// The only kit with two finder/verificator pairs. The first is a UPnP finder with a matching
    /// verificator, both reached through using aliases. The second is an ONVIF finder whose
    /// verificator receives the SVP pattern as its first argument, a null second pattern and
    /// BrandVerificationOnly.
    /// </summary>
    private DiscoveryKit CreateSvpDiscoveryKit()
    {
        DiscoveryKit discoveryKit = new DiscoveryKit();
        discoveryKit.AddTools(new BroadcastDeviceFinder5(), new DefaultDeviceVerificator());
        discoveryKit.AddTools(new OnvifDeviceFinder(), new OnvifDeviceVerificator(SvpModelRegex, null, RegexVerificationFlags.BrandVerificationOnly));
        discoveryKit.AuthInformation = new NetworkCredential("admin", "");

        return discoveryKit;
    }
}
