/*
 * Streams live video, and audio when sound is on, from a network camera into the frame pipeline.
 * The connect override builds a MediaStreamer from the credentials, host field, control port and
 * StreamType that derived classes fill in, asking for video only or video and audio. The start
 * override builds a video decoder and a sound depacketizer, links their events to base handlers,
 * and hands the streamer two callbacks that push every received chunk into them. Connect must run
 * before start, because start uses the Streamer that connect assigns.
 */
using System;
using System.Linq;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.SourceMBase;
using Basic.Data;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.EverFocus.Models.EvFocusEpn.Video;

/// <summary>
/// Source of real-time frames from a network camera.
/// </summary>
public abstract class CameraStreamBase2 : FrameProviderBase2
{
    #region fields

    protected ArchiveFrameDecoder VideoSource;
    private SoundDepacketizer soundDepacketizer;

    protected MediaStreamer Streamer;
    protected int StreamType;
    /// <summary>
    /// Protected and not readonly, so a derived class may swap it; OnVideoChunk passes whatever
    /// object the field holds when each chunk arrives.
    /// </summary>
    protected EncoderSettings VideoChunks = new ChunkForwarder();
    private readonly AudioCodec audioCodec = new AdpcmSoundDecoder(8000, GBitOrder.MsbFirst);

    #endregion fields

    #region constructors

    public CameraStreamBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    } // ctor


    #endregion constructors

    #region methods

    protected override bool _bMA9q4AD4EFFO8mWngcgmtXeBRD(CancellationToken b)
    {
        // Starts at 15000 and is tripled to 45000 when the base check returns true; the value is
        // handed to MediaStreamer unchanged.
        int timeout = 15000;
        if (base._LU5AB9oz23g5hmTP5FxfbbjwzER())
            timeout *= 3;

        if (conParams.IsSoundOn)
        {
            Streamer =
                new MediaStreamer( CameraCredentials,  _7Z6GkeiL76dS2AJdJd4hvAySxsA,
                controlPort, StreamType,
                conParams.IsNarrow, timeout, EpnStreamType.VideoAndAudio, 224, 0);
        }
        else
        {
            Streamer =
                new MediaStreamer(
                CameraCredentials, _7Z6GkeiL76dS2AJdJd4hvAySxsA, controlPort, StreamType,
                conParams.IsNarrow, timeout, EpnStreamType.VideoOnly, 224, 0);
        }
        // The connect result is the streamer's own return value, so a false here comes straight
        // from MediaStreamer.
        return Streamer._K1ejDdcdEBrWQPAiocjmDoLwiZc();
    } // _bMA9q4AD4EFFO8mWngcgmtXeBRD()



    protected override void DisposeStreamer()
    {
        // The field is set to null even when the stop call throws, so a later call does not stop
        // the same streamer twice; the exception is still rethrown to the caller.
        try
        {
            if (Streamer != null)
            {
                Streamer._pICaHpnta6Ar5UGWpKIK6AjuMrf();
                Streamer = null;
            }
        }
        catch (Exception)
        {
            Streamer = null;
            throw;
        }
    } // DisposeStreamer()



    protected override void _z7k4zV3gU8natrH4GOtEgwbo4mL(CancellationToken b)
    {
        // Both consumers are created before the streamer is handed the callbacks, since those
        // callbacks use them as soon as data arrives.
        VideoSource = new ArchiveFrameDecoder(ByteRefFactory);
        VideoSource._qNhAfjSiRTGX3yMtPyQzStwxgQU += _PHu1nPhnZrjGDMjutxhPkVyShzh;
        soundDepacketizer = new SoundDepacketizer(ByteRefFactory);
        soundDepacketizer._6b8t5dDWdWtfgvN8tFMsWxHGA7b += _Dp70uU0qmqVn4dm8TBGSp69TzvG;

        Streamer._nxWxjiJssFvDS9SDH6lxiI0aua8(OnVideoChunk, OnAudioChunk, null, b);
    } // _z7k4zV3gU8natrH4GOtEgwbo4mL()





    private void OnVideoChunk(ByteDataChunk b)
    {
        // Each video chunk is passed with true and the shared VideoChunks object.
        VideoSource._x7nDhBIjAvlStycMoZLzAbHSUVP(b, true, VideoChunks);
    }



    private void OnAudioChunk(ByteDataChunk b)
    {
        soundDepacketizer._7ZunQftTGywVNSKvVcS6Bz9IQmD(b, audioCodec);
    }

    #endregion methods
} // class
