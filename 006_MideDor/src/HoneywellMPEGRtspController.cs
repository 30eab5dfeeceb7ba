/*
 * Talks to a Honeywell camera over the RTSP control channel. It wraps XML bodies in RTSP
 * SET_PARAMETER requests sent as keep-alive traffic, and parses the camera's XML replies for
 * alarm-input state and motion status. SendRtspKeepAlive first queries the device configuration,
 * later sends a request that enables motion detection, and polls alarm inputs with a body chosen
 * by transport. ParseMotionStatus and SendRtspKeepAlive share the enable flag, so a reply showing
 * MDEN 1 stops further enable requests. Two small EventArgs classes map the parsed integers to the
 * values that the stream wrappers raise.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using System.IO;
using System.Text.RegularExpressions;
using RtspMediaStreamInfoBase = SdpTrackParser;

public class HoneywellMPEGRtspController
{
    private const int AlarmInputRequestPeriod = 2000;
    private const int MotionDetectionRequestPeriod = 1000;

    private const string AlarmInputDataPattern = @"<AlarmInput>(.*?)</AlarmInput>";
    // Описание алгоритма в ответе на запрос
    private const string MotionDetectionDescriptionPattern = @"<algorithmName>MD(.*?)</algorithmName><description>(.*?)</description>";
    private const string MotionDetectionEnabledPattern = @"<MDEN>1</MDEN>";

    /// <summary>
    /// This body is polled over TCP; over UDP the empty GPIOAlarmSettings element is sent instead.
    /// </summary>
    private const string PingRspString = @"<PingRsp/>";
    private const string EmptyGPIOAlarmSettingsRequest = @"<GPIOAlarmSettings/>";
    private const string EmptyLocalDeviceConfigurationRequest = @"<LocalDeviceConfiguration/>";

    /// <summary>
    /// Запрос на включение детектора движения.
    /// </summary>
    private const string EnableMotionDetectionRequest =
@"<LocalDeviceConfiguration><IPAddress /><SubnetMask /><DefaultGateway /><Multicast><MulticastEnable /><MulticastGroupAddress /><MulticastPort /></Multicast><NagleAlgorithm /><HTTPInterface /><DefPasword /><Blind></Blind><Blur></Blur><FOV></FOV><adminPassword /><guestPassword /><Devname /><OldPassword /><AudioStream><AudioInput></AudioInput><AudioDownStream /></AudioStream><MDLIST><MD><MDCH>0</MDCH><MDEN>1</MDEN><MDX>1</MDX><MDY>1</MDY><MDW>98</MDW><MDH>98</MDH><MDSEN>20</MDSEN><MDALARM>0</MDALARM></MD></MDLIST></LocalDeviceConfiguration>";

    private readonly ConnectionType _ConnectionType;
    private readonly RtspMediaStreamInfoBase _RtspStreamInfo;

    /// <summary>
    /// Set either after the enable request is written or when a parsed reply already shows
    /// &lt;MDEN&gt;1&lt;/MDEN&gt;. Once it is true, the motion-setup branch in SendRtspKeepAlive is
    /// skipped.
    /// </summary>
    private bool _enableMotionDetectionRequestIsSent = false;
    /// <summary>
    /// Remembers that a 1 was already returned, so repeated 1 statuses are reported only once.
    /// </summary>
    private bool _IsOutputOne = false;
    private bool _MotionDetectionDataReceived = false;
    
    private readonly Regex _AlarmInputRegex = new Regex(AlarmInputDataPattern, RegexOptions.Compiled);
    private readonly Regex _MotionDetectionDescriptionRegex = new Regex(MotionDetectionDescriptionPattern, RegexOptions.Compiled);
    private readonly Regex _MotionDetectionEnabledRegex = new Regex(MotionDetectionEnabledPattern, RegexOptions.Compiled);
    /// <summary>
    /// Both interval checks in SendRtspKeepAlive pass this same field by ref.
    /// </summary>
    private int? _KeepAliveRequestPeriodInMs = null;

    public HoneywellMPEGRtspController(RtspMediaStreamInfoBase RtspStreamInfo, ConnectionType ControllerType)
    {
        _ConnectionType = ControllerType;
        _RtspStreamInfo = RtspStreamInfo;
    }
    public void SendRtspKeepAlive(Stream rtspStream, ConnectionParameters connectionParameters)
    {
        // Trace with motion detection on: the first call writes the empty configuration query and
        // returns without polling alarms. Later calls send the enable request once the 1000 ms
        // check passes, and after that this branch no longer runs.
        if (!_enableMotionDetectionRequestIsSent && connectionParameters.IsCamMDEnabled)
        {
            if (!_MotionDetectionDataReceived)
            {
                var msg = PrepareKeepAliveMessage(EmptyLocalDeviceConfigurationRequest);
                StreamHelper.WriteBytes(rtspStream, msg);
                _MotionDetectionDataReceived = true;
                return;
            }
            else if (IntervalTimer.HasTimedOut(ref _KeepAliveRequestPeriodInMs, MotionDetectionRequestPeriod, false))
            {
                
                var msg = PrepareKeepAliveMessage(EnableMotionDetectionRequest);
                StreamHelper.WriteBytes(rtspStream, msg);
                _enableMotionDetectionRequestIsSent = true;
            }
        }

        // Alarm polling runs only with IO processing on and when the 2000 ms check passes. A
        // connection type other than TCP or UDP writes nothing.
        if (connectionParameters.IsIOProcessingOn
            && IntervalTimer.HasTimedOut(ref _KeepAliveRequestPeriodInMs, AlarmInputRequestPeriod, false))
        {
            if (_ConnectionType == ConnectionType.Tcp)
            {
                var msg = PrepareKeepAliveMessage(PingRspString);
                StreamHelper.WriteBytes(rtspStream, msg);
            }
            else if (_ConnectionType == ConnectionType.Udp)
            {
                var msg = PrepareKeepAliveMessage(EmptyGPIOAlarmSettingsRequest);
                StreamHelper.WriteBytes(rtspStream, msg);
            }
        }
    }

    public string BuildSetParameterRequest(string RequestBody)
    {
        // CSeq takes the current ChannelCount of the stream info and then increments it, so each
        // request advances it by one. Content-Length is the body's character count, for example 10
        // for "<PingRsp/>".
        var command = string.Format("SET_PARAMETER rtsp://{0} RTSP/1.0\r\nCSeq: {1}\r\nContent-type: {2}\r\nContent-Length: {3}\r\n\r\n{4}", 
_RtspStreamInfo.SessionName, 
_RtspStreamInfo.ChannelCount++,
_RtspStreamInfo.ContentType,
RequestBody.Length,
RequestBody);
        return command;
    }

    /// <summary>
    /// Классификация получаемых данных.
    /// </summary>
    /// <param name="DataFromCam">Данные от камеры Honeywell.</param>
    /// <param name="Data">Состояние тревожного входа.</param>
    /// <returns>False, если в сообщении нет данных о состоянии тревожного входа, true, если есть.</returns>
    public bool TryParseAlarmInput(string DataFromCam, out int Data)
    {
        // Only the first <AlarmInput> element is used. Its content goes through int.Parse, which
        // throws if it is not an integer.
        var match = _AlarmInputRegex.Match(DataFromCam);
        if (match.Success)
        {
            Data = int.Parse(match.Groups[1].Value);
            return true;
        }
        else
        {
            Data = -1;
            return false;
        }

    }

    /// <summary>
    /// Обработка полученных данных.
    /// </summary>
    /// <param name="DataFromCam">Данные от камеры Honeywell.</param>
    /// <returns>
    /// -1: Нет данных об изменении состояния детектора движения.
    /// 0: Движение не зафиксировано.
    /// 1: Движение зафиксировано.
    /// </returns>
    public int ParseMotionStatus(string DataFromCam)
    {
        // Both patterns are matched on the same text, so one reply can set the enable flag and
        // also carry a status.
        var matchDescription = _MotionDetectionDescriptionRegex.Match(DataFromCam);
        var matchEnabled = _MotionDetectionEnabledRegex.Match(DataFromCam);

        if (matchEnabled.Success)
        {
            _enableMotionDetectionRequestIsSent = true;
        }
        
        // The sequence 1, 1, 0, 0, 1 yields 1, -1, 0, 0, 1: a repeated 1 is suppressed, but every
        // 0 is returned. Statuses other than 0 and 1 give -1, and a non-integer description makes
        // int.Parse throw.
        if (matchDescription.Success)
        {
            var motionStatus = int.Parse(matchDescription.Groups[2].Value);
            if (!_IsOutputOne && motionStatus == 1)
            {
                _IsOutputOne = true;
                return motionStatus;
            }
            else if (motionStatus == 0)
            {
                _IsOutputOne = false;
                return motionStatus;
            }
        }

        return -1;
    }

    private byte[] PrepareKeepAliveMessage(string pureData)
    {
        var formattedCommand = BuildSetParameterRequest(pureData);
        // The request string is sent as UTF-8 bytes.
        var msg = System.Text.Encoding.UTF8.GetBytes(formattedCommand);
        return msg;
    }
}

internal class AlarmInputEventArgs : System.EventArgs
{
    public readonly int InputIndex;
    public AlarmInputEventArgs(int Data)
    {
        // Only 1 maps to 1, and any other value maps to 0.
        if (Data == 1)
        {
            InputIndex = 1;
        }
        else
        {
            InputIndex = 0;
        }
    }
}

internal class MotionDetectionEventArgs : System.EventArgs
{
    public readonly bool IsMotionDetected;
    public MotionDetectionEventArgs(int Data)
    {
        // Only 1 means motion, and any other value gives false.
        if (Data == 1)
        {
            IsMotionDetected = true;
        }
        else
        {
            IsMotionDetected = false;
        }
    }
}
