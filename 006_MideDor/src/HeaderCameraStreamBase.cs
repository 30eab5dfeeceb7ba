/*
 * Streams live video and optional audio from a network camera, feeding a fixed byte header into
 * the video decoder ahead of the first received chunk of each connection. Connect clears the
 * headerSent flag and builds a MediaStreamer for video alone or video plus audio. Start creates
 * the decoder and sound depacketizer, links their events to base handlers, and registers
 * OnVideoChunk and OnAudioChunk with the streamer. Connect has to run first, because start uses
 * the Streamer it assigns.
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
public abstract class HeaderCameraStreamBase : FrameProviderBase2
{
    #region fields

    private ArchiveFrameDecoder frameDecoder;
    private SoundDepacketizer soundDepacketizer;

    protected MediaStreamer  Streamer;
    protected int StreamType;
    /// <summary>
    /// Cleared on every connect, so each new session gets the header again before its own data.
    /// </summary>
    private bool headerSent;
    private readonly EncoderSettings videoChunks = new ChunkBuffer();
    private readonly AudioCodec audioCodec = new AdpcmSoundDecoder(8000, GBitOrder.MsbFirst);
    /// <summary>
    /// Fed to the decoder once per connection, ahead of any live data, and passed with false where
    /// live chunks pass true.
    /// </summary>
    private byte[] videoHeader =                     
    { 0x00, 0x00, 0x01, 0xb0, 0x01, 0x00, 0x00,
        0x01, 0xb5, 0x89, 0x13, 0x00, 0x00, 0x01, 0x00,
        0x00, 0x00, 0x01, 0x20, 0x00, 0xc4, 0x8d, 0x88,
        0x00, 0x7d, 0x28, 0x04, 0x80, 0x14, 0x63};

    #endregion fields

    #region constructors

    public HeaderCameraStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams,subParams)
    {
    } // ctor


    #endregion constructors

    #region methods

    protected override bool _bMA9q4AD4EFFO8mWngcgmtXeBRD(CancellationToken b)
    {
        headerSent = false;
        int timeout = 15000;
        // 15000 becomes 45000 when the base check returns true.
        if (base._LU5AB9oz23g5hmTP5FxfbbjwzER())
            timeout *= 3;

        if (conParams.IsSoundOn)
        {
            Streamer =
                new MediaStreamer(  CameraCredentials,  _7Z6GkeiL76dS2AJdJd4hvAySxsA,
                controlPort, StreamType,
                conParams.IsNarrow, timeout, EpnStreamType.VideoAndAudio, 224, 0);
        }
        else
        {
            Streamer =
                new MediaStreamer(
                CameraCredentials,  _7Z6GkeiL76dS2AJdJd4hvAySxsA, controlPort, StreamType,
                conParams.IsNarrow, timeout, EpnStreamType.VideoOnly, 224, 0);
        }
        return Streamer._K1ejDdcdEBrWQPAiocjmDoLwiZc();
    } // _bMA9q4AD4EFFO8mWngcgmtXeBRD()



    protected override void DisposeStreamer()
    {
        // The field is nulled even if the stop call throws, so no second stop hits the same
        // object; the exception still propagates.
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
        // Built before the streamer gets the callbacks, since OnVideoChunk and OnAudioChunk use
        // these objects at once.
        frameDecoder = new ArchiveFrameDecoder( ByteRefFactory);
        frameDecoder._qNhAfjSiRTGX3yMtPyQzStwxgQU += _PHu1nPhnZrjGDMjutxhPkVyShzh;
        soundDepacketizer = new SoundDepacketizer( ByteRefFactory);
        soundDepacketizer._6b8t5dDWdWtfgvN8tFMsWxHGA7b += _Dp70uU0qmqVn4dm8TBGSp69TzvG;

        Streamer._nxWxjiJssFvDS9SDH6lxiI0aua8(OnVideoChunk, OnAudioChunk, null, b);
    } // _z7k4zV3gU8natrH4GOtEgwbo4mL()





    private void OnVideoChunk(ByteDataChunk b)
    {
        // The header goes in before the first chunk; the flag is set only after that call returns,
        // so if it throws, the header is tried again on the next chunk.
        if (!headerSent)
        {
            frameDecoder._x7nDhBIjAvlStycMoZLzAbHSUVP(videoHeader, false, videoChunks);
            headerSent = true;
        }
        frameDecoder._x7nDhBIjAvlStycMoZLzAbHSUVP(b, true, videoChunks);
    }



    private void OnAudioChunk(ByteDataChunk b)
    {
        soundDepacketizer._7ZunQftTGywVNSKvVcS6Bz9IQmD(b, audioCodec);
    }

    #endregion methods
} // class
