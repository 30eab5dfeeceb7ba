/*
 * Registers one camera type with the plugin host; the type is found through ONVIF discovery, reads
 * its audio codec from a config reader and offers both JPEG and H.264 video. A static constructor
 * fills a one-entry model table and registers it with the device type registry. Initialize builds
 * the device type record from that table and attaches discovery, codec and camera service
 * factories. It then registers the record, followed by two media stream descriptions. The camera
 * service wires in digital input and archive helpers and maps each channel stream kind to an
 * input, motion detection or RTSP stream class.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Beward.Models.BD_Series.Beward_BD4070.Detection;
using MideDor.DevCon.Beward.Models.BD_Series.IO;
// CameraConfigReader2 is the built CameraConfig (the same param.cgi queries, control port 5656); the Beward BD input
// stream is the built DigitalInputMonitor2 (it polls /cgi-bin/io/input.cgi, CgiPaths.InputPath of BewardDigitalIo).
using CameraConfigReader2 = CameraConfig;
using Beward_BD_IO_SubStream = DigitalInputMonitor2;
using BewardMacroscopMotionDetectionSubStream = MideDor.DevCon.Beward.Models.BD_Series.Beward_BD4070.Detection.Beward_BD_MotionDetection_SubStream;

/// <summary>
/// Плагин для объявления поддерживаемого типа устройств (ip камер)
/// </summary>
public class LogipixPlugin : IPlugin
{
    #region Константы

    /// <summary>
    /// GUID камеры для производителя "Logipix"
    /// </summary>
    public const string DeviceTypeId = "2510E78E-47A8-47CF-9C16-6A801C29292D";

    /// <summary>
    /// Производитель камеры
    /// </summary>
    public const string BrandName_Logipix = "Logipix";


    #endregion

    #region Статические Поля

    /// <summary>
    /// Both port number arguments carry the same value. The descriptor is listed after the catalog
    /// default port on the record's external port list.
    /// </summary>
    public static ExternalNetworkPortDescriptor DetectionPort = new ExternalNetworkPortDescriptor(5656, 5656, "DetectionPortName", "DetectionPortComment", NetworkPortType.ListenTcp, ProtocolType.Tcp);


    /// <summary>
    /// Словарь поддерживаемых типов камер
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    #endregion
    #region Интерфейс IPlugin

    /// <summary>
    /// A new Guid is built on every read, but all reads compare equal because the string is fixed.
    /// </summary>
    public Guid Id { get { return new Guid("ACCB6620-7B9C-4B27-A41B-321ED3C2E5B3"); } }

    public string Name { get { return BrandName_Logipix; } }

    public string TargetSystemName { get { return "Macroscop"; } }

    /// <summary>
    /// Waiter for plugin initialize
    /// </summary>    
    public void Initialize(IPluginHost host)
    {
        RegisterDevTypes(host);
    }


    #endregion

    #region Open/Close

    /// <summary>
    /// Runs once before first use of the class, so ModelNames holds the entry before
    /// RegisterDevTypes indexes it. A duplicate key here would throw ArgumentException and fail
    /// type initialization.
    /// </summary>
    static LogipixPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DeviceTypeId), "LPIX2-series");

        foreach (var guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }

    #endregion
    #region Методы

    /// <summary>
    /// Работа со словарём поддерживаемых функций
    /// </summary>
    /// <param name="host"></param>
    private void RegisterDevTypes(IPluginHost host)
    {
        #region Logipix 2510E78E-47A8-47CF-9C16-6A801C29292D
        DevType_RegInfo h264_Logipix = new DevType_RegInfo();
        h264_Logipix.DeviceTypeGuid = new Guid(DeviceTypeId);
        // Discovery matches devices against the brand name case-insensitively and uses a fixed
        // credential pair. The second argument is passed as null.
        h264_Logipix.GetDiscoveryKit = delegate
        {
            return new OnvifDiscoveryKit(new Regex(BrandName_Logipix, RegexOptions.IgnoreCase), null, new NetworkCredential("admin", "admin"), RegexVerificationFlags.None);
        };

        // The indexer throws KeyNotFoundException for an absent key. The static constructor adds
        // exactly this Guid, so the lookup succeeds.
        h264_Logipix.DevTypeModelName = ModelNames[h264_Logipix.DeviceTypeGuid];
        h264_Logipix.DevTypeBrandName = BrandName_Logipix;
        // Only a dynamic codec is declared up front. The concrete codec comes from
        // GetOutputSoundCodec, which builds a new config reader for the given connection on each
        // call and returns its GetAudioCodec result.
        h264_Logipix.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
        h264_Logipix.GetOutputSoundCodec = (conParam) =>
        {
            var c = new CameraConfigReader2(conParam);
            return c.GetAudioCodec();
        };




        h264_Logipix.Capabilities =
                     DevType_Capabilities.Archive |
                     DevType_Capabilities.Ptz |
                     DevType_Capabilities.Archive |
                     DevType_Capabilities.DigitalInputs |
                     DevType_Capabilities.ExternalNetworkPorts;


        h264_Logipix.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor, DetectionPort };
        // The host calls this factory with connection settings and substream parameters. subParams
        // must not be null, since its Length is read below.
        h264_Logipix.GetCameraService = (conParam, subParams) =>
        {
            // The service also receives an alarm source and an archive source provider, each built
            // from the same connection parameters.
            var cs = new CameraService(conParam, subParams)
            {
                AlarmSource = new BewardDigitalIo(conParam)
                ,ArchiveSourceProvider = new PtzController4(conParam)
            };
            // Event and MdStream resolve to the same motion detection type through the alias
            // above. Input uses its own substream class.
            cs.StreamClasses[ChannelStreamTypes.IO] = typeof(Beward_BD_IO_SubStream);
            cs.StreamClasses[ChannelStreamTypes.Event] = typeof(BewardMacroscopMotionDetectionSubStream);
            cs.StreamClasses[ChannelStreamTypes.MdStream] = typeof(Beward_BD_MotionDetection_SubStream);




            cs.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspSubStream2);
            cs.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(RtspSubStream2);
            // Extra streams are mapped only for exactly two substream parameters. With one
            // parameter, or three or more, only Primary and PrimarySecondary get RTSP classes.
            if (subParams.Length == 2)
            {
                cs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspSubStream2);
                cs.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspSubStream2);
            }
            return cs;
        };

        host.RegisterDevType(h264_Logipix);
        // Two media stream descriptions are registered for the same device type, JPEG first and
        // then H.264. Both use a passive listening control connection and identical stream kind
        // flags, including ExtraArchiveStream.
        MediaStream_RegInfo MJPEG_Logipix = new MediaStream_RegInfo();
        MJPEG_Logipix.DeviceTypeGuid = new Guid(DeviceTypeId);

        MJPEG_Logipix.StreamFormat = VideoStreamFormats.JPEG;
        MJPEG_Logipix.ConnectionType = NetworkConnectionTypes.ControlListenPassive;
        MJPEG_Logipix.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.Event | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(MJPEG_Logipix);



        MediaStream_RegInfo h264_0_Logipix = new MediaStream_RegInfo();
        h264_0_Logipix.DeviceTypeGuid = new Guid(DeviceTypeId);

        h264_0_Logipix.StreamFormat = VideoStreamFormats.H264;
        h264_0_Logipix.ConnectionType = NetworkConnectionTypes.ControlListenPassive;
        h264_0_Logipix.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.Event | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(h264_0_Logipix);
        #endregion

    }
    #endregion
}
