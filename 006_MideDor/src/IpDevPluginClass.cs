/*
 * Registers two camera types with the plugin host and supplies the motion-alarm stream that the
 * PTZ type uses. The static constructor fills ModelNames and the device type registry. Initialize
 * then sets the log manager and registers the AC type, which is built through a shared helper, and
 * the PTZ type. Each type gets an ONVIF discovery kit that checks the brand pattern, and for PTZ
 * the model pattern too. For each PTZ camera the host calls GetCameraService, which picks MJPEG or
 * RTP-based sources per sub-stream format and maps the motion slot to OnvifAlarmStream.
 * OnvifAlarmStream instances share one ONVIF event client per key, attaching in OpenStream and
 * detaching in ClearSources.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Basic.Utils;
using Basic.Utils.Events;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

/// <summary>
/// Плагин для реализации работы со сторонними устройствами. Может не регистрировать типы устройств,
/// если работа с ними осуществляется другим механизмом.
/// </summary>
public class AmatekPlugin : IPlugin
{
    /// <summary>
    /// Parsed into a Guid in the static constructor and in both registration methods; each use
    /// looks up ModelNames by this value.
    /// </summary>
    public const string AcDeviceTypeId = "134E7537-6576-406F-83E3-499D3D4F6220";
    public const string PtzDeviceTypeId = "BF05B186-F808-429C-ABA7-D52CD454DB9D";
    public const string BrandName = "Amatek";

    /// <summary>
    /// Registration reads model names from here by GUID, so each registered type needs an entry.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Passed to both discovery verifiers; matching ignores case and culture.
    /// </summary>
    public static readonly Regex BrandPattern;

    /// <summary>
    /// Used only by the PTZ verifier, so only devices whose model matches it are taken as the PTZ
    /// type.
    /// </summary>
    private static readonly Regex _PtzModelPattern;

    /// <summary>
    /// Внешние сетевые порты
    /// </summary>
    public static readonly ExternalNetworkPortDescriptor OnvifPortDescriptor =
        new ExternalNetworkPortDescriptor(80/*порт по умолчанию*/, 8999 /*по умолчанию*/,
            "OnvifPort", "OnvifPortComment", NetworkPortType.OnlyForSubStreams, ProtocolType.Tcp);

    /// <summary>
    /// Статический конструктор плагина. Задает соотношение ID - имя модели камеры.
    /// </summary>
    static AmatekPlugin()
    {
        // Static field initializers, OnvifPortDescriptor among them, run before this body, so the
        // descriptor is ready before any registration runs.
        _PtzModelPattern = new Regex("ptz22h", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        ModelNames = new Dictionary<Guid, string>();
        BrandPattern = new Regex("amatek", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        ModelNames.Add(new Guid(AcDeviceTypeId), "AC-(IDxxx, ISxxx)");
        ModelNames.Add(new Guid(PtzDeviceTypeId), "PTZ");
        // Registers both model names with the shared registry once per process.
        foreach (var guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }
    public Guid Id { get { return new Guid("98BC7A3C-1D1A-4CB5-A9FF-92F17EAEE7BB"); } }
    public string Name { get { return BrandName; } }
    public string ProductLabel { get { return "Macroscop"; } }

    /// <summary>
    /// Метод инициализации плагина
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        // The log manager is set before either type is registered, and the AC type is registered
        // before the PTZ type.
        LogFacade.LogManager = host.GetCamerasLogManager();
        _RegisterAcDeviceType(host);
        _RegisterPtzDeviceType(host);
    }

    /// <summary>
    /// Регистрация типа устройств AC
    /// </summary>
    private void _RegisterAcDeviceType(IPluginHost pluginHost)
    {
        Guid acTypeGuid = new Guid(AcDeviceTypeId);
        // The helper builds the base registration info; the discovery kit is assigned to it
        // afterwards.
        DevType_RegInfo acDevTypeRegInfo = AkTechnologyPlugin.CreateDevTypeRegInfo(pluginHost, acTypeGuid, BrandName, ModelNames[acTypeGuid], true);
        acDevTypeRegInfo.GetDiscoveryKit = () =>
        {
            DiscoveryKit discoveryKit = new DiscoveryKit();
            // Only the brand is verified here; BrandVerificationOnly lets any model of the brand match,
            // so the null model pattern is never consulted.
            discoveryKit.AddTools(new OnvifDeviceFinder(), new OnvifDeviceVerificator(BrandPattern, null, RegexVerificationFlags.BrandVerificationOnly));
            discoveryKit.AuthInformation = new NetworkCredential("admin", "admin");
            return discoveryKit;
        };
    }

    /// <summary>
    /// Регистрация типа устройств PTZ
    /// </summary>
    private void _RegisterPtzDeviceType(IPluginHost pluginHost)
    {
        DevType_RegInfo ptzDevTypeRegInfo = new DevType_RegInfo
        {
            //Доменное имя камеры на основе GUID
            DeviceTypeGuid = new Guid(PtzDeviceTypeId),
            GetDiscoveryKit = () =>
            {
                DiscoveryKit discoveryKit = new DiscoveryKit();
                // The model pattern is passed without the BrandVerificationOnly flag, so the model
                // is checked as well as the brand, unlike in the AC kit.
                discoveryKit.AddTools(new OnvifDeviceFinder(), new OnvifDeviceVerificator(BrandPattern, _PtzModelPattern, RegexVerificationFlags.None));
                discoveryKit.AuthInformation = new NetworkCredential("admin", "");
                return discoveryKit;
            }
        };
        // Название(так камера будет называться в интерфейсе программы)
        ptzDevTypeRegInfo.DevTypeModelName = ModelNames[ptzDevTypeRegInfo.DeviceTypeGuid];
        //Добавили имя из константы выше
        ptzDevTypeRegInfo.DevTypeBrandName = BrandName;
        // Adds MotionDetection and PTZ to the capabilities, and the ONVIF port is listed below
        // next to the default port descriptor.
        ptzDevTypeRegInfo.Capabilities = DevType_Capabilities.Audio | DevType_Capabilities.Video |
                                         DevType_Capabilities.ControlableViaDevCon |
                                         DevType_Capabilities.ChannelQuantity_2 |
                                         DevType_Capabilities.MotionDetection |
                                         DevType_Capabilities.PTZ;
        //описание внешних сетевых портов
        ptzDevTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { OnvifPortDescriptor, NetworkPortCatalog.DefaultPortDescriptor };
        // Called for each camera; subParams[0] must exist. Example: an MJPEG main sub-stream and
        // an H264 second one give Primary → MjpegStream2 and ExtraStream, ExtraArchiveStream →
        // VideoSubStreamSource, with no PrimarySecondary slot.
        ptzDevTypeRegInfo.GetCameraService = (conParams, subParams) =>
        {
            // A separate PtzConfigSource is created for each camera service from that camera's
            // connection parameters.
            CameraService cameraService = new CameraService(conParams, subParams) { PtzController = new PtzConfigSource(conParams) };
            // The motion slot is mapped for every camera, whatever the sub-stream formats are.
            cameraService.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(OnvifAlarmStream);
            // An MJPEG main stream gets no PrimarySecondary slot, which agrees with the MJPEG
            // registration below leaving out PrimarySecondary and ExtraArchiveStream.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MjpegStream2);
            }
            else
            {
                cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(VideoSubStreamSource);
                cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(VideoSubStreamSource);
            }
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(MjpegStream2);
                }
                else
                {
                    cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(VideoSubStreamSource);
                    cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(VideoSubStreamSource);
                }
            }
            return cameraService;
        };
        //Фабричный метод регистрации типа устройства
        pluginHost.RegisterDevType(ptzDevTypeRegInfo);

        MediaStream_RegInfo h264StreamRegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = ptzDevTypeRegInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Udp
        };
        // H264 declares all five stream types that the camera service can fill when the
        // sub-streams are RTP-based.
        h264StreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                                             ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream |
                                                             ChannelStreamTypes.MdStream;
        pluginHost.RegisterMediaStreamInfo(h264StreamRegInfo);

        MediaStream_RegInfo mjpegStreamRegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = ptzDevTypeRegInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Udp
        };
        // MJPEG declares only three types, matching the slots MjpegStream2 and the alarm stream
        // can take when a sub-stream is MJPEG.
        mjpegStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                                              ChannelStreamTypes.MdStream;
        pluginHost.RegisterMediaStreamInfo(mjpegStreamRegInfo);
    }
}

/// <summary>
/// Класс, отражающий информацию о состоянии устройства по тревожному потоку ONVIF.
/// </summary>
[Obsolete(@"Устарел от 24.05.2018. Вместо этого использовать ""OnvifAlarmSubStream""")]
internal class OnvifAlarmStream : CameraStreamBase
{
    /// <summary>
    /// Внешний тревожный порт ONVIF
    /// </summary>
    public const int OnvifPort = 8999;

    /// <summary>
    /// Held from OpenStream until ClearSources; stays null if OpenStream never ran.
    /// </summary>
    private OnvifClient2 _OnvifAlarmConsumer;
    private readonly string _SharedKey;

    #region Construct
    //Конструктор - на основании ConnectionParameters и SubStreamParameters мы должны быть в состоянии продолжить ведение потока
    public OnvifAlarmStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        int newExternalHttpPort = ConnectionHelper.GetNetworkPortFromAddress(conParams, 80);
        int httpPort = ConnectionHelper.GetExternalNetworkPort(conParams,
            AmatekPlugin.OnvifPortDescriptor);
        // Example: host A, port 80 read from the address (80 is the default passed in) and
        // external ONVIF port 8999 give "A:80:8999"; streams with equal keys share one client.
        _SharedKey = $"{conParams.Address}:{newExternalHttpPort}:{httpPort}";
    }
    #endregion

    protected override bool OpenStream(CancellationToken cancelToken)
    {
        // Get reuses the client already stored for the key or calls _CreateEventConsumer, so only
        // the first stream with a given key creates a client and starts listening.
        _OnvifAlarmConsumer = SharedObject<OnvifClient2>.Get(_SharedKey, _CreateEventConsumer);
        _OnvifAlarmConsumer.MotionDetected += _HandleMotionRects;
        _OnvifAlarmConsumer.DetectionRaised += _HandleReboot;
        return true; // Инициализация прошла успешно
    }
    protected override void ClearSources()
    {
        // Null when OpenStream never ran.
        if (_OnvifAlarmConsumer != null)
        {
            _OnvifAlarmConsumer.MotionDetected -= _HandleMotionRects;
            _OnvifAlarmConsumer.DetectionRaised -= _HandleReboot;
            // Every Get in OpenStream needs a matching Return here to release the shared entry;
            // the last Return disposes the client.
            SharedObject<OnvifClient2>.Return(_SharedKey);
        }
    }

    /// <summary>
    /// Does no frame work itself: it sleeps in 750 ms steps until isRunning is true or cancellation
    /// is requested, while alarms arrive through the client's events.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cancelToken)
    {
        while (!isRunning && !cancelToken.IsCancellationRequested)
        {
            Thread.Sleep(750);
        }
    }

    #region Event consumer 
    private OnvifClient2 _CreateEventConsumer()
    {
        var trackingOptions = new StreamProviderBase3(ConParams, AllSubParams, "PT14S", true, false, true);

        var eventConsumer = new OnvifClient2(trackingOptions);
        // Listening starts when the client is created, before OpenStream attaches this stream's
        // handlers.
        eventConsumer.RunListenOnvifFacts();
        return eventConsumer;
    }

    private void _HandleMotionRects(object sender, EventArg<Rect[]> e)
    {
        OnMotionDetected(e.Value);
    }

    /// <summary>
    /// DetectionRaised carries no rectangles and is reported as no motion.
    /// </summary>
    private void _HandleReboot(object sender, EventArgs e)
    {
        OnNoMotionDetected();
    }
    #endregion
}
