/*
 * Runs an RTSP session over TCP. The base class handles each handshake step, and the DESCRIBE
 * reply and the two SETUP replies are then parsed into a session-state object whose track, payload
 * and channel results configure frame reception. SetFrameCallbacks builds one channel record per
 * detected track and passes the records, with the connection's stream, to an interleaved reader.
 * The three parse steps must run before it so that channel numbers and payload types are filled.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;
// The channel record and the interleaved reader (stream + channel list, one read loop) are the built PendingFrameRecord/InterleavedPacketReader3.
using RtpFrameBuffer3 = PendingFrameRecord;
using InterleavedPacketReader = InterleavedPacketReader3;

public class RtspStreamSession2 : RtspTcpCameraBase
{
    public RtspStreamSession2(string userName, string password, RtspStreamType streamType, string host, int port, string path, bool primaryFlag, bool secondaryFlag)
        : base(userName, password, streamType, host, port, path, primaryFlag, secondaryFlag)
    {
        // The session state lives in the inherited sessionState field, and SetFrameCallbacks casts
        // it back to SdpTrackParser2 to reach VideoConfig; with another type those as-casts yield
        // null and the VideoConfig access throws.
        this.sessionState = new SdpTrackParser2();
        this.sessionState.RequestedStreamType = streamType;
        this.sessionState.ControlUrl = String.Format("rtsp://{0}:{1}{2}", host, port, path);    
    }

    protected override bool ParseDescribeResponse(string response)
    {
        // Each override lets the base class check the reply first and parses it into the session
        // state only when that check passes; a false from either aborts the step.
        if (!base.ParseDescribeResponse(response))
            return false;

        return this.sessionState.ParseMediaDescription(response, false);
    }

    protected override bool ParseSetupVideoResponse(string response)
    {
        if (!base.ParseSetupVideoResponse(response))
            return false;

        // The video SETUP reply fills the primary RTP/RTCP channel pair used by the video record.
        return this.sessionState.ParseSessionResponse(response, false);
    }

    protected override bool ParseSetupAudioResponse(string response)
    {
        if (!base.ParseSetupAudioResponse(response))
            return false;

        // The audio SETUP reply fills the secondary channel pair used by the audio record.
        return this.sessionState.ParseTransportHeader(response, false);
    }

    public override void SetFrameCallbacks(Action<byte[], bool> videoCallback, Action<byte[], bool> audioCallback)
    {
        List<RtpFrameBuffer3> frameBuffers = new List<RtpFrameBuffer3>();

        // A video record is built for VideoAndAudio or while DetectedStreamType is still 0, so an
        // AudioOnly result gets none. Codec configuration longer than four bytes goes to the video
        // callback with the flag true before any RTP data is read.
        if (this.sessionState.DetectedStreamType == RtspStreamType.VideoAndAudio || this.sessionState.DetectedStreamType == 0)
        {
            // Convert.ToByte parses the channel strings as decimal, so "0" from interleaved=0-1
            // becomes channel 0; non-numeric text or a value above 255 throws.
            RtpFrameBuffer3 videoBuffer = new RtpFrameBuffer3(Convert.ToByte(this.sessionState.RtpChannelRange), Convert.ToByte(this.sessionState.RtcpChannelRange), this.sessionState.VideoPayloadType, null, false, videoCallback);
            frameBuffers.Add(videoBuffer);

            //остальное в событии для этого потока
            if ((this.sessionState as SdpTrackParser2).VideoConfig != null && (this.sessionState as SdpTrackParser2).VideoConfig.Length > 4)
                videoCallback.Invoke((this.sessionState as SdpTrackParser2).VideoConfig, true);
        }

        if (this.sessionState.DetectedStreamType == RtspStreamType.VideoAndAudio || this.sessionState.DetectedStreamType == RtspStreamType.AudioOnly)
        {
            RtpFrameBuffer3 audioBuffer = new RtpFrameBuffer3(Convert.ToByte(this.sessionState.SecondaryRtpChannelRange), Convert.ToByte(this.sessionState.SecondaryRtcpChannelRange), this.sessionState.AudioPayloadType, null, false, audioCallback);
            frameBuffers.Add(audioBuffer);
        }

        // With no track records nothing could be received, so the method throws instead of
        // starting the reader.
        if (frameBuffers.Count > 0)
        {
            InterleavedPacketReader reader = new InterleavedPacketReader(tcpClient.GetStream(), frameBuffers);
            // CancellationToken.None means no cancellation can be requested through this token.
            reader.ReadInterleavedFrames(System.Threading.CancellationToken.None);
        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
