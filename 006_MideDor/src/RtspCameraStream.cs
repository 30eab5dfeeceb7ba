/*
 * Runs an RTSP session to the camera and, once it is set up, turns the same socket into a
 * TCP-interleaved receive loop. The constructor replaces the base request state with an
 * RtspSessionState2, whose parse methods check the DESCRIBE, SETUP and PLAY answers after the base
 * checks pass. StartReceiving blocks the caller inside rtpListenerTCP until cancellation or a read
 * failure, and shares one lock object with an InterleavedStreamReader on that stream. Stop takes
 * that lock and then aborts the reader, and SendAudioFrame works only while the reader exists.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

public class RtspCameraStream : RtspStreamBase3
{
    /// <summary>
    /// Created in StartReceiving and cleared in Stop; SendAudioFrame needs it set, so it can be
    /// used only between those two calls.
    /// </summary>
    private InterleavedStreamReader interleavedReader;

    /// <summary>
    /// Replaced with a fresh object on each StartReceiving; the reader, the listener and Stop all
    /// lock that one instance, which serializes socket reads, writes and shutdown.
    /// </summary>
    private object syncLock = new object();

    public RtspCameraStream(string UserAgent, string SessionName, RtspStreamType StreamType, string RtspAddress, int RtspPort,
        string RtspAskForPath, bool flagExtraData, bool flagSendRTCP, bool useFrameStreamingExtraCompatibility)
        : base(UserAgent, SessionName, StreamType, RtspAddress, RtspPort,
        RtspAskForPath, flagExtraData, useFrameStreamingExtraCompatibility)
    {
        // This replaces the state the base constructor set, and both the fields set below and the
        // casts to RtspSessionState2 in StartReceiving depend on this assignment.
        this.RtspRequest = new RtspSessionState2();
        // With this false, the listener writes its RTCP reports as raw bytes instead of Base64
        // text.
        this.RtspRequest.useFrndlyStreamingData = false;
        this.RtspRequest.userAgent = UserAgent;
        this.RtspRequest.sessionName = SessionName;
        // Send RTCP messages if connection option is checked
        this.RtspRequest.flagSendRTCP = flagSendRTCP;
        this.RtspRequest.rtspStreamType = StreamType;
        // The URL uses _request as it stands at the moment the constructor runs.
        this.RtspRequest.rtspAddress = string.Format("rtsp://{0}:{1}{2}", RtspAddress, RtspPort, _request);
    }

    protected override bool CheckOptionsResponse(string response)
    {
        if (!base.CheckOptionsResponse(response))
        {
            return false;
        }
        return true;
    }

    protected override bool CheckDescribeResponse(string response)
    {
        if (!base.CheckDescribeResponse(response))
        {
            return false;
        }
        return this.RtspRequest.ParseDescribeResponse(response, false);
    }

    protected override bool CheckSetupResponse(string response)
    {
        if (!base.CheckSetupResponse(response))
        {
            return false;
        }
        return this.RtspRequest.ParseSetupResponse(response, false);
    }

    protected override bool CheckPlayResponse(string response)
    {
        if (!base.CheckPlayResponse(response))
        {
            return false;
        }
        return this.RtspRequest.ParsePlayResponse(response, false);
    }

    /// <summary>
    /// Listener thread that receives data from the camera
    /// </summary>
    public override void StartReceiving(Action<byte[], bool> CallbackOnVideoFrame, Action<byte[], bool> CallbackOnAudioFrame, Action<byte[]> CallbackOnTroubleFrame, CancellationToken token)
    {
        List<ChannelHandler> lstAllRTPContaners = new List<ChannelHandler>();
        if (this.RtspRequest.streamType == RtspStreamType.VideoAndAudio || this.RtspRequest.streamType == RtspStreamType.VideoOnly)
        {
            // Add new video stream
            ChannelHandler rtpContainerVideo = new ChannelHandler(Convert.ToByte(this.RtspRequest.rtpintreleavedPlayload), Convert.ToByte(this.RtspRequest.rtpintreleavedPlayload_v), this.RtspRequest.FormatVideoStream, FrameFormatHelper.GetFrameStartBytes(VideoStreamFormats.H264), false, CallbackOnVideoFrame, CallbackOnTroubleFrame);
            lstAllRTPContaners.Add(rtpContainerVideo);
            // SPS and PPS from the session state go to the video callback, with the flag set,
            // before any RTP data is read.
            CallbackOnVideoFrame(((RtspSessionState2)(object)this.RtspRequest).SpsFrame, true);
            CallbackOnVideoFrame(((RtspSessionState2)(object)this.RtspRequest).PpsFrame, true);
        }
        if (this.RtspRequest.streamType == RtspStreamType.VideoAndAudio || this.RtspRequest.streamType == RtspStreamType.AudioOnly)
        {
            ChannelHandler rtpContainerAudio = new ChannelHandler(Convert.ToByte(this.RtspRequest.rtpintreleavedPlayload_a), Convert.ToByte(this.RtspRequest.rtpintreleavedPlayload_v_a), this.RtspRequest.FormatAudioStream, null, false, CallbackOnAudioFrame, CallbackOnTroubleFrame);
            lstAllRTPContaners.Add(rtpContainerAudio);
        }
        // If neither video nor audio was requested, no handler exists and an ApplicationException
        // is thrown instead.
        if (lstAllRTPContaners.Count > 0)
        {
            // RTP data arrives on the RTSP socket itself, framed as TCP-interleaved packets.
            NetworkStream stream = RtspSocket.GetStream();

            syncLock = new object();
            interleavedReader = new InterleavedStreamReader(stream, syncLock);
            interleavedReader.Start();

            rtpListenerTCP streamListener = new rtpListenerTCP(lstAllRTPContaners, this.RtspRequest, stream, stream, syncLock);
            // Blocks here until the token is cancelled or the listener throws on a failed read.
            streamListener.ReceiveLoop(token);
            return;
        }
        throw new ApplicationException("Failed to start receiving data on RTSP");
    }

    public override bool Stop()
    {
        lock (syncLock)
        {
            // Waits for any locked socket read or write on the shared object to finish before the
            // base shutdown runs.
            base.Stop();
        }
        if (interleavedReader != null)
        {
            interleavedReader.Abort();
            interleavedReader = null;
        }
        // Always reports success.
        return true;
    }

    public void SendAudioFrame(RawSoundFrame frm)
    {
        interleavedReader.SendAudioFrame(frm);
    }
}
