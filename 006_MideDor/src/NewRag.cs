/*
 * Streams MPEG-4 video from a camera over a StreamSession. Connect runs the base connect, then
 * opens a session that requests video and audio when sound is on, or video only otherwise.
 * BeginReceiving hands the session two callbacks. Video chunks are split at MPEG-4 frame start
 * markers, and each non-empty piece goes to the frame sink. CloseStream ends the session. Connect
 * must run before BeginReceiving, because streamer is null until then.
 */
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Vivotek.Models.Vivotek_6xxxCam.Video;
using System;
using System.Collections.Generic;
using System.Threading;


public abstract class CameraStreamProvider8 : Mpeg4StreamProviderBase2
{
    /// <summary>
    /// Null until Connect runs, and null again after CloseStream.
    /// </summary>
    protected StreamSession streamer;

    public CameraStreamProvider8(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect(CancellationToken token)
    {
        base.Connect(token);
        if (conParams.IsSoundOn)
        {
            streamer = new StreamSession(
                Credentials2, host, port, conParams.IsNarrow,
                VcmStreamType.VideoAndAudio, VCMtype.MP4V.ToString().ToLower(), VCMtype.AAC.ToString().ToLower(), GetStreamPath());
        }
        else
        {
            streamer = new StreamSession(
                Credentials2, host, port, conParams.IsNarrow,
                VcmStreamType.VideoOnly, VCMtype.MP4V.ToString().ToLower(), VCMtype.AAC.ToString().ToLower(), GetStreamPath());
        }
        // The result of Connect is whether the session opened; the value returned by base.Connect
        // is ignored.
        return streamer.OpenSession();
    }

    protected override void CloseStream()
    {
        try
        {
            if (streamer != null)
            {
                streamer.CloseSession();
                streamer = null;
            }
        }
        catch (Exception)
        {
            // Clears the field even when CloseSession throws, so a later close skips the failed
            // session, then rethrows.
            streamer = null;
            throw;
        }
    }

    protected override void BeginReceiving(CancellationToken token)
    {
        streamer.StartReceiving(OnVideoData, OnAudioData, token);
    }

    void OnVideoData(byte[] data)
    {
        if (data == null || data.Length == 0) return;
        List<byte[]> frames = FrameAssembler6.SplitByMarker(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MPEG4));
        foreach (byte[] frame in frames)
        {
            if (frame != null && frame.Length != 0)
            {
                // FrameTimestamp is passed by ref, so the sink can change the shared timestamp.
                frameSink.PushFrame(frame, 0, frame.Length, StreamId, ref FrameTimestamp);
            }
        }
    }

    private void OnAudioData(byte[] data)
    {
    }

    protected override string GetUserName()
    {
        return String.Empty;
    }

    protected override string GetPassword()
    {
        return null;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
    }
}
