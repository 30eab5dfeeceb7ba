/*
 * Reads the device's RTSP event stream and turns its text messages into digital-input and motion
 * events. Start builds a door-phone controller and hands it to the input helper, so each parsed
 * alarm input updates the door state. The controller's open and close events then start and stop
 * the door-open alarm. ProcessRtspMessage decodes every chunk as UTF-8 and routes it by keyword to
 * the input or detection helper, each gated by its own connection setting. Stop detaches the
 * handlers and frees both helpers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.BaseServices.Media;
using Gardalor.MediaAlgorithms;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using MideDor.DevCon.KENO.Models.KN_PVN1BR.Detection;
using MideDor.DevCon.KENO.Models.KN_PVN1BR.IO;

internal class KenoAlarmStreamProvider : BaseFrameProvider2
{
    private DoorPhoneController _doorPhoneController;
    private KN_PVN1BR_InputHelper _inputHelper;
    private KN_PVN1BR_DetectionHelper _detectionHelper;

    public KenoAlarmStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string GetStreamPath()
    {
        return @"/ch01.264";
    }

    /// <summary>
    /// The controller and helpers are created before base.Start so they exist when the first event
    /// message arrives.
    /// </summary>
    protected override bool Start()
    {
        _doorPhoneController = new DoorPhoneController();
        _doorPhoneController.DoorOpened += _DoorPhoneController_DoorOpened;
        _doorPhoneController.DoorClosed += _DoorPhoneController_DoorClosed;
        _inputHelper = new KN_PVN1BR_InputHelper(_ProcessDigitalInputsSignal, _doorPhoneController);
        _detectionHelper = new KN_PVN1BR_DetectionHelper(ConParams, _ProcessMotionRects, _ProcessMotionEnd, false);

        var result = base.Start();

        return result;
    }

    protected override void Stop()
    {
        _doorPhoneController.DoorOpened -= _DoorPhoneController_DoorOpened;
        _doorPhoneController.DoorClosed -= _DoorPhoneController_DoorClosed;
        _inputHelper.FreeResources();
        _detectionHelper.FreeResources();
        base.Stop();
    }

    protected override int GetRtspPort()
    {
        return 554;
    }

    protected override FragmentSource _GetRtspConnectionHelperTransRt(StreamRequest owner)
    {
        // The request is switched to real-time events before the connection is built from it.
        owner._SetNetworkStreamType(NetworkStreamType.RealTimeEvents);
        var result = new KenoRtspConnection(owner, _TcpClientSystemFacts);
        return result;
    }

    protected override List<RtpStreamInfo> CreateRtpStreams(RtspStreamInfo streamInfo)
    {
        var streams = new List<RtpStreamInfo>();
        // Only the video track is used: its channel and payload type must be integer strings,
        // otherwise int.Parse throws, and the single stream built from them is marked as metadata.
        int channel = int.Parse(streamInfo.VideoInterleavedChannel);
        int payloadType = int.Parse(streamInfo.VideoPayloadType);
        var stream = new RtpStreamInfo(channel, payloadType, streamInfo.VideoEncoding, null, false, null, null);
        stream.SetChannelType(RtpChannelType.Metadata);
        streams.Add(stream);
        return streams;
    }

    protected override void ProcessRtspMessage(ByteDataChunk chunk, bool isLast, double timestamp)
    {
        if (chunk == null)
            return;

        var message = Encoding.UTF8.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
        // One message reaches both helpers when it holds both keywords and both settings are on.
        if (conParams.IsIOProcessingOn && message.Contains("DigitalInput"))
        {
            _inputHelper.ProcessAlarmInData(message);
        }
        if (conParams.IsCamMDEnabled && message.Contains("MotionAlarm"))
        {
            _detectionHelper.ProcessDetectionData(message);
        }
    }

    private void _DoorPhoneController_DoorOpened(object sender, EventArgs e)
    {
        _StartDoorOpenAlarm();
    }

    private void _DoorPhoneController_DoorClosed(object sender, EventArgs e)
    {
        _StopDoorOpenAlarm();
    }
}
