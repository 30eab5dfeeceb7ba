/*
 * Streams live video, and audio when sound is on, through an EpnStreamSession: OpenStream builds
 * and initializes the session, PlaybackLoop wires the decoders to it and starts receiving, and
 * ClearSources disconnects it. Video chunks pass through _videoSource with the NAL validator into
 * PushFrame, and audio chunks are decoded by _soundSource with the IMA ADPCM codec into
 * PushSoundFrame.
 */
using System;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.EverFocus.Models.EvFocusEpn.Video;
using NalUnitValidator = H264VideoCodec;
using ImaAdpcmCodec = ImaAdpcmFormat;

public abstract class EpnStreamProvider : CameraStreamBase
{
    #region Приватные переменные и св-ва (основные)
    private readonly VideoCodec2 _nalValidator;
    private VideoStreamDecoder _videoSource;
    private AudioFrameDispatcher _soundSource;
    protected EpnStreamSession session;
    protected int _deviceNumber;
    private readonly CodecBase _audioCodec = new ImaAdpcmCodec(8000, default(GBitOrder));
    #endregion
    #region Кон-ры и деструкторы
    public EpnStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // Validation stays off unless the additional parameter usenalunitvalidation is set to
        // true.
        bool useNalUnitValidation = GetAdditionalParam("usenalunitvalidation", false);
        _nalValidator = new NalUnitValidator(useNalUnitValidation);
    }

    #endregion
    #region Переопределенные методы (приватные)

    protected override bool OpenStream(CancellationToken ct)
    {
        // Used by the session as both request and read/write timeout; narrow links get three times
        // as long, 45000 ms.
        int connectionTimeout = 15 * 1000; //15 сек
        if (IsNarrow)
        {
            connectionTimeout *= 3;
        }

        // The branches differ only in stream type; 224 becomes the video channel marker and 0 the
        // audio one, and incoming chunks are routed by those ids.
        if (conParams.IsSoundOn)
        {
            session = new EpnStreamSession(
                credentials,
                ipAddress,
                port,
                _deviceNumber,
                conParams.IsNarrow,
                connectionTimeout,
                EpnStreamType.VideoAndAudio,
                224,
                0);
        }
        else
        {
            session = new EpnStreamSession(
                credentials,
                ipAddress,
                port,
                _deviceNumber,
                conParams.IsNarrow,
                connectionTimeout,
                EpnStreamType.VideoOnly,
                224,
                0);
        }

        return session.Initialize();
    }
    protected override void ClearSources()
    {
        try
        {
            if (session != null)
            {
                session.Disconnect();
                session = null;
            }
        }
        catch (Exception)
        {
            // The field is cleared even when disconnecting fails, so the next open builds a new
            // session, and the error is still passed up.
            session = null;
            throw;
        }
    }
    protected override void PlaybackLoop(CancellationToken ct)
    {
        // Both decoders are created and subscribed before StartReceiving, so handlers exist for
        // the first chunk.
        _videoSource = new VideoStreamDecoder(memoryManager);
        _videoSource.FrameReceived += PushFrame;
        _soundSource = new AudioFrameDispatcher(memoryManager);
        _soundSource.FrameReceived += PushSoundFrame;
        session.StartReceiving(OnFrameReceived, OnSoundReceived, null, ct);
    }
    private void OnFrameReceived(ByteDataChunk frame)
    {
        _videoSource.Submit(frame, true, _nalValidator);
    }

    private void OnSoundReceived(ByteDataChunk frame)
    {
        _soundSource.PushPayload(frame, _audioCodec);
    }

    #endregion
}
