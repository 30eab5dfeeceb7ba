// The Belravio Melnonex-clone registration with its live stream and outputs.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO;
using BELRAVIO_DD_RTSPStream = RealMonitorStreamProvider;
using BELRAVIO_DD_IvaObjectsSubStream = MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO.BELRAVIO_DD3_AlarmSubStream;
using ArchiveSubStreamSpeeds = MelnonexArchiveSubStream;

/// <summary>
/// Builds and registers one camera type with the host; each call uses its own guid, model and
/// brand, so several models can share this code.
/// </summary>
static class CameraRegistration
{
    /// <summary>
    /// Общий метод регистрации, специфичные параметры:
    /// модель, бренд
    /// </summary>
    public static DevType_RegInfo CreateDevTypeRegistration(IPluginHost host, Guid guid, string modelName, string brandName, bool skipAlarmSubStream = false)
    {
        DevType_RegInfo rv = new DevType_RegInfo()
        {
            DeviceTypeGuid = guid,
            DevTypeModelName = modelName,
            DevTypeBrandName = brandName,
            Capabilities =
                DevType_Capabilities.VSThroughTRSUp |
                DevType_Capabilities.MultiformatStreamSupport |
                DevType_Capabilities.Archive |
                // Возможность удаления грани у реального объекта при удалении объекта
                // в макроскопе (поддерживаются трансляции, где параметр DeviceId не используется, например ХИК, АТИС, Milestone и т.п.)
                // Для камер всегда ставится.
                DevType_Capabilities.ControlableViaDevCon |
            // Не очевидно, но в линии 0 - отдается не основной поток, а первый доп поток,
            // однако взятие основного потока за счет "плавающего профиля" регуллируется на уровне конечных потоков
            // (MediaStream_RegInfo.Capabilities.SupportedStreamTypes)
            DevType_Capabilities.SupportsSubStream,
            StorageType = DeviceStorageType.OnDevice,

            ArchivePlaybackSpeeds = ArchiveSubStreamSpeeds.SpeedSteps,
            ExternalNetworkPortDescriptors =
                new List<ExternalNetworkPortDescriptor>() {
                NetworkPortCatalog.DefaultPortDescriptor,
                RtspPortDefaults.RtspPortDescriptor
                },
            SupportedOutputSoundCodec = new G711AOutputSoundCodec(8000, 160 * 4),
            GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
            {
                // The delegate runs per camera connection, so each service gets its own config
                // provider and stream mapping built from that connection's parameters.
                var service = new CameraService(conParam, subParams)
                {
                    CapabilitiesSource = new DevConfigProvider(conParam),
                };

                // When skipAlarmSubStream is true the service has no digital outputs controller,
                // so no alarm output HTTP calls are ever made for that model.
                if (!skipAlarmSubStream)
                    service.DigitalOutputsController = new DigitalOutputsProvider(conParam);

                // Main stream and its stub both map to the RTSP stream class; only the host's
                // stream type decides which camera profile is requested.
                service.StreamClasses[ChannelStreamTypes.Primary] = typeof(BELRAVIO_DD_RTSPStream);
                service.StreamClasses[ChannelStreamTypes.Event] = typeof(BELRAVIO_DD3_AlarmSubStream);
                // Autotracking arrows are served by the same alarm substream class as alarms.
                service.StreamClasses[ChannelStreamTypes.IO] = typeof(BELRAVIO_DD3_AlarmSubStream);
                service.StreamClasses[ChannelStreamTypes.MdStream] = typeof(BELRAVIO_DD_IvaObjectsSubStream);
                service.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(BELRAVIO_DD_RTSPStream);
                service.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(MelnonexArchiveSubStream);

                // Потоки, которые присутствуют только при конфигурации 2 вкладки
                if (subParams.Length == 2)
                {
                    // These mappings exist only when two parameter sets are passed; with one set,
                    // requests for Stream2 find no class.
                    service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(BELRAVIO_DD_RTSPStream);
                    service.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(BELRAVIO_DD_RTSPStream);
                }

                return service;
            }
        };
        // One media stream registration per video format (MPEG4, H264, HEVC), each with the same
        // connection types and all stream types, all tied to the same guid.
        var mediaStreamInfo3 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = guid,
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Both | NetworkConnectionTypes.Rtsp,
        };
        mediaStreamInfo3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
        // The device type is registered before any media stream info that refers to its guid.
        host.RegisterDevType(rv);
        host.RegisterMediaStreamInfo(mediaStreamInfo3);

        var mediaStreamInfo2 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = guid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Both | NetworkConnectionTypes.Rtsp,
        };
        mediaStreamInfo2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
        host.RegisterMediaStreamInfo(mediaStreamInfo2);

        var mediaStreamInfo4 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = guid,
            StreamFormat = VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Both | NetworkConnectionTypes.Rtsp,
        };
        mediaStreamInfo4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
        host.RegisterMediaStreamInfo(mediaStreamInfo4);
        return rv;
    }
}


class RealMonitorStreamProvider : BaseAvStreamProvider
{
    /// <summary>
    /// Конструктор унаследован, так как в потоке нет своих параметров
    /// </summary>
    public RealMonitorStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    protected override string GetMediaPath()
    {
        //subtype 0 - main stream, 1 - additional
        string baseCmd = "/cam/realmonitor?channel={0}&subtype={1}";
        // Channel 0 is sent as 1, so the URL channel is always 1-based.
        int channel = ConParams.ChannelNum == 0 ? 1 : ConParams.ChannelNum;
        // Main asks for subtype 0; every other stream type falls through to subtype 1.
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            return String.Format(baseCmd, channel, 0);
        }
        return String.Format(baseCmd, channel, 1);
    }

    protected override int GetTcpPort()
    {
        // RTSP port is fixed at 554 whatever the connection parameters hold.
        return 554;
    }
}


/// <summary>
/// Sends alarm output queries and switch commands to the camera over HTTP GET.
/// </summary>
class AlarmOutputClient
{
    private const string _webGetInputStatusCmd = "/cgi-bin/alarm.cgi?action={0}";
    /// <summary>
    /// Output number is inserted as is into AlarmOut[n]; callers pass the index the camera expects.
    /// </summary>
    private const string _webSetOutputStatusCmd = "/cgi-bin/configManager.cgi?action=setConfig&AlarmOut[{0}].Mode={1}";

    private readonly ConnectionParameters _conParams;
    private readonly HttpRequester _httpRequester;
    /// <summary>
    /// Reads the first "result=&lt;digits&gt;" from a reply, case-insensitive.
    /// </summary>
    private readonly Regex _portCountRegex = new Regex(@"result=(?<count>\d+)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>
    /// .ctor.
    /// </summary>
    public AlarmOutputClient(ConnectionParameters conParams)
    {
        this._conParams = conParams;
        this._httpRequester = new HttpRequester();
    }

    public void SetOutputState(int number, int state)
    {
        string cmd = String.Format(_webSetOutputStatusCmd, number, state);
        string response = CameraCommandSender.ExecuteGetRequest(_httpRequester, _conParams, cmd);
        // Any reply without "OK" in it, in any case, is treated as a failure and raised as a
        // controller exception.
        if (response.IndexOf("OK", StringComparison.InvariantCultureIgnoreCase) == -1)
            throw new DigitalOutputsControllerException(String.Format("Неверный ответ с камеры: {0}", response));
    }

    public int QueryIntValue(string portCommand)
    {
        string cmd = String.Format(_webGetInputStatusCmd, portCommand);
        string response = CameraCommandSender.ExecuteGetRequest(_httpRequester, _conParams, cmd);
        return ParsePortCount(response);
    }

    private int ParsePortCount(string response)
    {
        Match match = _portCountRegex.Match(response);
        // A reply with no result field reads as 0, so a camera that does not answer the count
        // query shows no outputs.
        if (!match.Success)
            return 0;

        // A value too large for Int32 throws here.
        return Int32.Parse(match.Groups["count"].Value);
    }
}


class DigitalOutputsProvider : DigitalOutputsControllerBase
{
    private readonly AlarmOutputClient _controller;

    public DigitalOutputsProvider(ConnectionParameters conParams) : base(conParams)
    {
        _controller = new AlarmOutputClient(conParams);
    }


    public override void Reinitialization()
    {
        Capabilities.OutputsStatesRequestSupported = true;
        // The output count is queried once at initialization and reused by every state split.
        Capabilities.OutputsCount = GetOutputsCount();
    }
    private int GetOutputsCount()
    {
        return _controller.QueryIntValue("getOutSlots");
    }

    public override void SetOutput(int buttonNumber, int state)
    {
        _controller.SetOutputState(buttonNumber, state);
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        int states = _controller.QueryIntValue("getOutStates");
        return SplitOutputsStates(states);
    }

    /// <summary>
    /// Each bit of the raw value is one output, lowest bit first; for 2 outputs and raw 5 (binary
    /// 101) the states are port 0 = 1, port 1 = 0; bits past OutputsCount are ignored.
    /// </summary>
    private List<DigitalPort> SplitOutputsStates(int rawStates)
    {
        List<DigitalPort> rv = new List<DigitalPort>();
        for (int i = 0; i < Capabilities.OutputsCount; i++)
        {
            int state = (rawStates >> i) & 0x1;
            rv.Add(new DigitalPort(i, state));
        }
        return rv;
    }
}
