/*
 * Opens the RTSP session for camera providers and turns received audio payloads into typed sound
 * frames. Connect expects a subclass to have filled cameraHost, controlPort, cameraPath and the
 * RTSP flags before it runs. It then creates and starts an RtspSession2, requesting audio only
 * when sound is enabled. OnSoundDataReceived reads the codec description from that session's
 * AudioInfo, so it relies on Connect having created the session.
 */
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using System;
using System.Threading;

public abstract class RtspCameraBase : RtspProviderBase
{        
    public RtspCameraBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams , Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) 
        : base(conParams , subParams)
    {
    }

    protected override bool Connect(CancellationToken cancellationToken)
    {
        RtspStreamType streamType = RtspStreamType.None;
        if (conParams.IsSoundOn)
        {
            streamType = RtspStreamType.VideoAndAudio;
        }
        else
        {
            streamType = RtspStreamType.VideoOnly;
        }

        // The base result is not checked; the session is created whatever that call returns.
        base.Connect(cancellationToken);

        try
        {
            rtspSession = new RtspSession2(
            conParams.Login, 
            conParams.Password, 
            streamType, 
            cameraHost, 
            controlPort, 
            cameraPath,
            conParams.IsNarrow, 
            rtspFlag1,
            rtspFlag2,
            rtspFlag3,
            rtspFlag4,
            rtspFlag5,
            conParams.IsIpv6Enabled);

            // The start result becomes the connect result; an exception during construction or
            // start is logged and reported as false.
            return rtspSession.Start();
        }
        catch (Exception ex)
        {
            Logger.Write(string.Format("Unsuccessful establishment of a camera with a camera. \n{0}", ex.ToString()));
            return false;
        }
    }

    protected virtual void OnSoundDataReceived(byte[] data, bool marker)
    {
        if (data == null || data.Length==0)
            return;

        // CodecData begins with a 4-byte length in the machine's byte order, followed by that many
        // bytes of UTF-8 codec name, then the remaining bytes as bitrate text.
        var controlCode = BitConverter.ToInt32(rtspSession.AudioInfo.CodecData, 0);
        var codecName = System.Text.Encoding.UTF8.GetString(rtspSession.AudioInfo.CodecData, 4, controlCode).Trim();
                                
        
        RawSoundFrame frameToStream = null;
        if (string.Compare(codecName, EncodingFormats.G726_32.ToString(),true)==0)
        {
            // The trailing text is parsed as an integer and multiplied by 1000, e.g. "32" gives
            // 32000; int.Parse throws on non-numeric text.
            var bitRateStr = System.Text.Encoding.UTF8.GetString(rtspSession.AudioInfo.CodecData, 4 + controlCode, rtspSession.AudioInfo.CodecData.Length - 4 - controlCode);
            frameToStream = new RawG726Frame(ByteRefFactory.CreateReferencedBytesFrom(data), int.Parse(bitRateStr) * 1000, GBitOrder.Normal);
        }
        else if (string.Compare(codecName, "l16", true) == 0)
        {
            // The fixed arguments 8000, 16 and 1 are used for every l16 payload, whatever the
            // session reports.
            frameToStream = new RawPCMFrame(ByteRefFactory.CreateReferencedBytesFrom(data), 8000, 16, 1, GBitOrder.Normal);
        }
        else
        {
            // Every other codec goes through AudioTranscoder; a null result drops the payload
            // without emitting a frame.
            var rawBytes = AudioTranscoder.Transcode(data);
            if (rawBytes == null)
                return;

            frameToStream = new RawG711UFrame(ByteRefFactory.CreateReferencedBytesFrom(rawBytes));
        }

        // Each frame goes both to the sound frame handler and to the base frame path, in that
        // order.
        soundFrameHandler.Handle((RawFrame)frameToStream);
        base.OnFrameReceived((RawFrame)frameToStream);

        return;
    }
}
