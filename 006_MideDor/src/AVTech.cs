/*
 * Drives a networked PTZ camera and sends outgoing audio to it over HTTP. The controller reads the
 * camera's capability list and preset list from CGI text responses. It caches preset names so
 * presets can be selected by index. It turns zoom, focus, pan/tilt and stop calls into fixed
 * serial command strings posted to a serial CGI endpoint. The audio class opens a raw TCP
 * connection and writes a hand-built HTTP POST header itself, then streams queued RawG711UFrame
 * payload bytes over that same connection at a paced interval until cancelled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Device.Alarm.DigitalOutputs;
using Basic.Net;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using System.Net;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Basic.Queues;
using System.Text.RegularExpressions;

/// <summary>
/// Capabilities are filled in by Reinitialization. PresetNames must be loaded through
/// GetPresetsNames before SetPresetPosition can index into it.
/// </summary>
public class AvtechPtzController : PtzControllerBase
{
    private readonly ConnectionParameters _conParams;
    private const string _cRequestForCapabilityInfo = "/cgi-bin/nobody/Capability.cgi?action=get";
    private const string _cRequestForPresetsList = "/cgi-bin/supervisor/Preset.cgi?action=list";
    private const string _cPreset = "/cgi-bin/user/PTZ.cgi?action=goto&preset_name={0}";
    /// <summary>
    /// MoveTo fills this with the target point and the frame size it refers to; point (320,240) in
    /// a 640x480 frame gives PointX=320&amp;PointY=240&amp;Resolution=640x480.
    /// </summary>
    private const string _cMoveToMacAttr = "action=set&info=coordinates&PointX={0}&PointY={1}&Resolution={2}x{3}";

    /// <summary>
    /// Places one space-separated serial command string in the data field of a write request; every
    /// continuous move, zoom, focus and stop call is posted to _cSerialSettings through this
    /// template.
    /// </summary>
    private const string _cPostDataMacAttr = "action=write&device=MASTER&channel=1&data={0}&profile=1";
    private const string _cRequestPtzMacAttr = "/cgi-bin/user/PTZ.cgi";

    private const string _cSerialSettings = "/cgi-bin/user/Serial.cgi";

    /// <summary>
    /// Each of these strings is inserted unchanged into the data field of _cPostDataMacAttr.
    /// </summary>
    private const string _cInPositiveDirectWithProp = "07 D0 01 55 4A BF C8 C8 00 23";
    private const string _cInNegativeDirectWithProp = "07 D0 01 55 4A EF C8 C8 00 23";
    private const string _cInPositiveVertWithProp = "07 D0 01 55 4A DF C8 C8 00 23";
    private const string _cInNegativeVertWithProp = "07 D0 01 55 4A 7F C8 C8 00 23";
    private const string _cInPositiveHorizWithProp = "07 D0 01 55 4A AF C8 C8 00 23";
    private const string _cInNegativeHorizWithProp = "07 D0 01 55 4A 6F C8 C8 00 23";
    private const string _cInNegativeHorizPositiveVert = "07 D0 01 55 4A 9F C8 C8 00 23";
    private const string _cInNegativeHorizNegativeVert = "07 D0 01 55 4A 5F C8 C8 00 23";
    private const string _cInStop = "07 D0 01 55 4B 0F FF 7F 00 23";
    private const string _cInZoomIn = "07 D0 01 55 4B FE FF 6E 00 23";
    private const string _cInZoomOut = "07 D0 01 55 4B FD FF 6D 00 23";
    private const string _cFocusNear = "07 D0 01 55 4B F7 FF 67 00 23";
    private const string _cFocusFar = "07 D0 01 55 4B FB FF 6B 00 23";

    /// <summary>
    /// LoadPresetNames fills this with name-to-camera-id pairs, and clears it only after a
    /// non-empty preset response.
    /// </summary>
    private readonly Dictionary<string, int> _presetToIdMap = new Dictionary<string, int>();

    public AvtechPtzController(ConnectionParameters conParams) : base(conParams)
    {
        _conParams = conParams;
    }

    public string[] LoadPresetNames()
    {
        var presetsOfCamera = new List<string>();
        var request = new RequestSettings(_conParams, _cRequestForPresetsList);
        var webRequest = WebRequestFactory.CreateGetRequest(request);
        // A null or empty reply counts as failure: the map keeps its previous contents and an
        // empty array is returned.
        var response = CgiExecutor.ExecuteText(webRequest, null, null, null);

        if (string.IsNullOrEmpty(response))
        {
            LogHelper.LogError("Ошибка при получении пресетов PTZ-камеры", "{DDC9FB17-6199-408F-9ECB-81AB09C52E71}");
            return presetsOfCamera.ToArray();
        }

        _presetToIdMap.Clear();

        // <Пример> Preset.0.Name=Region2 Preset.1.Name=Region1 Preset.10.Name=Movement1
        var matches = Regex.Matches(response, @"Preset\.(?<Id>\d+)\.Name=(?<Name>\w+)");
        foreach (Match match in matches)
        {
            // The 0 passed here is what StringToInt is given as its fallback when the id text does
            // not convert.
            var presetId = Basic.ConvertHelper.StringToInt(match.Groups["Id"].Value, 0);
            var presetName = match.Groups["Name"].Value;
            // Dictionary.Add throws ArgumentException if the camera reports the same name twice,
            // which ends the load partway through.
            _presetToIdMap.Add(presetName, presetId);
            presetsOfCamera.Add(presetName);
        }
        // The array keeps the order of the response, and SetPresetPosition indexes into this
        // order.
        return presetsOfCamera.ToArray();
    }

    public override string[] GetPresetsNames()
    {
        // Refreshes the cached PresetNames on every call, so an index handed out earlier refers to
        // this latest list.
        PresetNames = LoadPresetNames();
        return PresetNames;
    }

    // Переопределение информации о типе камере и ее операнд
    public override void Reinitialization()
    {
        var hasPan = false;
        var hasTilt = false;

        var request = new RequestSettings(_conParams, _cRequestForCapabilityInfo);
        var webRequest = WebRequestFactory.CreateGetRequest(request);
        string response = CgiExecutor.ExecuteText(webRequest, null, null, null);

        // A reply such as Capability.PTZ=Pan,Tilt,Zoom yields the captures Pan, Tilt and Zoom from
        // the repeated group. A null reply becomes an empty string, so there are no captures.
        Match match = Regex.Match(response ?? string.Empty, @"Capability\.PTZ=((?<Capability>\w+),?)+");
        // Move directions are rebuilt from zero on each call, but the focus, zoom and move-to
        // flags below are only ever set to true here and never cleared.
        Capabilities.SupportedContiniousMoveDirections = 0;

        foreach(Capture capture in match.Groups["Capability"].Captures)
        {
            if(capture.Value == "Pan")
            {
                Capabilities.SupportedContiniousMoveDirections |= PanTiltDirection.Right
                    | PanTiltDirection.Left;
                hasPan = true;
            }
            if(capture.Value == "Tilt")
            {
                Capabilities.SupportedContiniousMoveDirections |= PanTiltDirection.Up
                    | PanTiltDirection.Down;
                hasTilt = true;
            }
            if(capture.Value == "Focus")
            {
                Capabilities.ContiniousFocusSupports = Capabilities.ManualFocusSupports = true;
            }
            if(capture.Value == "Zoom")
            {
                Capabilities.ContiniousZoomSupports =
                Capabilities.ZoomSupports = true;
            }
            if(capture.Value == "HotPoint")
            {
                Capabilities.MoveToSupports = true;
            }
        }

        // Diagonals are added only when both axes are reported; with Pan and Tilt present the mask
        // holds all eight directions.
        if(hasPan && hasTilt)
        {
            Capabilities.SupportedContiniousMoveDirections |= PanTiltDirection.UpRight | PanTiltDirection.DownRight
                    | PanTiltDirection.UpLeft | PanTiltDirection.DownLeft;
        }

        // Step moves are always reported as unsupported.
        Capabilities.SupportedStepMoveDirections = 0;

        // The base call runs last so that it sees the capabilities set above.
        base.Reinitialization();
    }

    // Позиционирование по пресету
    public override void SetPresetPosition(int presetId)
    {
        // presetId indexes the cached PresetNames array rather than the camera id, so GetPresetsNames
        // must have run first; an index outside that array throws.
        var presetString = PresetNames[presetId];
        // The cached name fills preset_name in a GET URL; the response text is not inspected.
        var postData = string.Format(_cPreset, presetString);
        var request = new RequestSettings(_conParams, postData);
        var webRequest = WebRequestFactory.CreateGetRequest(request);
        var response = CgiExecutor.ExecuteText(webRequest, null, null, null);
    }

    // Движения камеры
    protected override void ZoomInContinuous(int speed)
    {
        var postData = string.Format(_cPostDataMacAttr, _cInZoomIn);
        SendSetValueRequest(_cSerialSettings, postData);
    }

    protected override void ZoomOutContinuous(int speed)
    {
        var postData = string.Format(_cPostDataMacAttr, _cInZoomOut);
        SendSetValueRequest(_cSerialSettings, postData);
    }

    protected override void FocusNearContinuous(int speed)
    {
        var postData = string.Format(_cPostDataMacAttr, _cFocusNear);
        SendSetValueRequest(_cSerialSettings, postData);
    }

    protected override void FocusFarContinuous(int speed)
    {
        var postData = string.Format(_cPostDataMacAttr, _cFocusFar);
        SendSetValueRequest(_cSerialSettings, postData);
    }

    protected override void MoveContinuous(int p_Dir, int v_Dir)
    {
        var postData = string.Empty;
        // Only the signs choose the command, and the magnitudes are ignored. Each of the eight
        // combinations with at least one non-zero sign maps to one constant. When both values are
        // zero no branch matches, and an empty postData is still posted.
        if (p_Dir > 0 && v_Dir > 0)
        {
            postData = string.Format(_cPostDataMacAttr, _cInNegativeHorizWithProp);
        }
        else if (p_Dir > 0 && v_Dir < 0)
        {
            postData = string.Format(_cPostDataMacAttr, _cInNegativeHorizNegativeVert);
        }
        else if (p_Dir < 0 && v_Dir > 0)
        {
            postData = string.Format(_cPostDataMacAttr, _cInPositiveHorizWithProp);
        }
        else if (p_Dir < 0 && v_Dir < 0)
        {
            postData = string.Format(_cPostDataMacAttr, _cInNegativeHorizPositiveVert);
        }
        else if (p_Dir > 0 && v_Dir == 0)
        {
            postData = string.Format(_cPostDataMacAttr, _cInNegativeVertWithProp);
        }
        else if (p_Dir < 0 && v_Dir == 0)
        {
            postData = string.Format(_cPostDataMacAttr, _cInPositiveDirectWithProp);
        }
        else if (p_Dir == 0 && v_Dir > 0)
        {
            postData = string.Format(_cPostDataMacAttr, _cInNegativeDirectWithProp);
        }
        else if (p_Dir == 0 && v_Dir < 0)
        {
            postData = string.Format(_cPostDataMacAttr, _cInPositiveVertWithProp);
        }
        SendSetValueRequest(_cSerialSettings, postData);
    }

    public override void MoveTo(Point position, Size resolution)
    {
        var postData = string.Format(_cMoveToMacAttr,
            position.X, position.Y, resolution.Width, resolution.Height);
        // Unlike the continuous moves, this goes to the PTZ CGI rather than the serial endpoint.
        SendSetValueRequest(_cRequestPtzMacAttr, postData);
    }

    public override void Stop()
    {
        var postData = string.Format(_cPostDataMacAttr, _cInStop);
        SendSetValueRequest(_cSerialSettings, postData);
    }

    /// <summary>
    /// Posts postData as the body to uri on the camera. The response text is read and discarded, so
    /// callers get no success indication unless the call throws.
    /// </summary>
    private void SendSetValueRequest(string uri, string postData)
    {
        var request = new RequestSettings(_conParams, uri);
        var postDataObj = new WebRequestData(postData);
        var webRequest = WebRequestFactory.CreatePostRequest(request);
        var response = CgiExecutor.ExecuteText(webRequest, postDataObj, null, null);
    }
}

/// <summary>
/// Frames handed to PushSoundFrame wait in a queue of capacity 16. OpenStream connects the socket
/// and writes the request header, PlaybackLoop writes the frames after it, and ClearSources
/// releases the socket.
/// </summary>
class AvtechAudioOutput : CameraStreamBase
{
    /// <summary>
    /// The network stream of _socketClient, shared by OpenStream, which writes the header, and
    /// PlaybackLoop, which writes audio after it.
    /// </summary>
    private Stream _fileWriterStream;

    private const int _defaultOutputSoundQueueCapacity = 16;

    /// <summary>
    /// Its character count is used as Content-Length, which matches its UTF-8 byte count because
    /// every character is ASCII.
    /// </summary>
    private const string _cHttpRequestPostData =
        "action=transmit&mode=mono&sample_bits=8&sample_rate=8000";

    /// <summary>
    /// Passed to FramePacer2 in PlaybackLoop, whose WaitIfNeeded is called after each written
    /// frame.
    /// </summary>
    private const int _singleAVTechDataTransmitIntervalMs = 110;

    private System.Net.Sockets.TcpClient _socketClient;

    // Данные для очереди выходного звука и сам класс, выполняющий управление потоком этой очереди
    private readonly OutputSoundQueue _outputSoundQueue =
        new OutputSoundQueue(_defaultOutputSoundQueueCapacity);

    public AvtechAudioOutput(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    protected override void PushSoundFrame(RawSoundFrame soundFrame)
    {
        _outputSoundQueue.Enqueue(soundFrame);
    }

    // Установка соединения с камерой и отправка запроса на передачу звука
    protected override bool OpenStream(CancellationToken cancelToken)
    {
        // Fixes the port at 80 before ipAddress and port are used to connect below.
        base.SetServerAndPort(80);

        // Надо каждый раз ОБЯЗАТЕЛЬНО очищать элементы из очереди выходного звука для
        // избежания их скопления до предельного значения 16
        ((DataQueueBase<RawSoundFrame>)_outputSoundQueue).Clear();

        _socketClient = SocketFactory.CreateClient(conParams.IsNarrow, 
            conParams.IsIpv6Enabled);
        _socketClient.Connect(ipAddress, port);
        _fileWriterStream = _socketClient.GetStream();

        // The request is written by hand on this socket, with Connection: Keep-Alive, so the audio
        // bytes that follow go out on the same connection right after the form body.
        var request = _InitPostMsgRequestForAvTech();

        byte[] requestBytes = Encoding.UTF8.GetBytes(request);
        _fileWriterStream.Write(requestBytes, 0, requestBytes.Length);

        // No reply from the camera is read, so true means only that the connect and the write did
        // not throw.
        return true;
    }

    // Реализация закрытия соединения с камерой на конкретном storage'е
    protected override void ClearSources()
    {
        SocketCloser.ReleaseClient(_socketClient);
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        FramePacer2 timer = new FramePacer2(_singleAVTechDataTransmitIntervalMs);
        while (!cancellationToken.IsCancellationRequested)
        {
            // A null result or any frame that is not a RawG711UFrame fails the pattern, so nothing
            // is written or paced and the loop rechecks cancellation.
            if (_outputSoundQueue.Dequeue(1000) is RawG711UFrame
                currRawAudioFrame)
            {
                // Only the undecoded slice of the frame's buffer is sent, as raw bytes with no
                // framing around them.
                _fileWriterStream.Write(currRawAudioFrame.UndecodedRefData.Buffer, 
                    currRawAudioFrame.UndecodedRefData.Offset, currRawAudioFrame.
                    UndecodedRefData.Length);
                timer.WaitIfNeeded();
            }
        }
    }

    // Инициализация
    private string _InitPostMsgRequestForAvTech()
    {
        // The user name and password are combined into a Basic token for the Authorization header.
        var authLine = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName,
            credentials.Password);
        // The blank line after Authorization ends the headers, and the form body follows at once;
        // its length must match Content-Length.
        var request =
            $"POST /cgi-bin/supervisor/Audio.cgi HTTP/1.1\r\n" +
            $"Accept: */*\r\n" +
            $"Accept-Language: en-us\r\n" +
            $"User-Agent: AVTECH/1.0\r\n" +
            $"Host: {ipAddress}:{port}\r\n" +
            $"Content-Length: {_cHttpRequestPostData.Length}\r\n" +
            $"Content-Type: application/x-www-form-urlencoded\r\n" +
            $"Connection: Keep-Alive\r\n" +
            $"Authorization: { authLine }\r\n\r\n" +
            $"{_cHttpRequestPostData}";
        return request;
    }
}
