/*
 * Abstract camera stream that receives video and audio through an RTSP client session and feeds
 * the resulting frames to the base stream. OpenStream fills rtspConfig from the connection fields,
 * stores a new RtspStreamClient3 in streamSession and connects it. PlaybackLoop then creates the
 * video decoder and the audio dispatcher and starts receiving, with OnVideoPacket and
 * OnAudioPacket as the packet callbacks. Video goes from videoSource to OnVideoFrame and then
 * PushFrame. Audio goes with a chosen codec to soundSource, whose frames reach PushSoundFrame and
 * then the client's SendAudioFrame. ClearSources disconnects the session and drops it.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Basic.Device;
using Basic.Device.CameraService;
using System.Threading;

/// <summary>
/// Ltv-0840
/// </summary>
public abstract
    class CameraStreamBase4 : CameraStreamBase
{
    /// <summary>
    /// Holds the RtspStreamClient3 built by OpenStream. PlaybackLoop and PushSoundFrame use it only
    /// when it is that type, and ClearSources sets it back to null.
    /// </summary>
    protected       RtspRequest                     streamSession;
    /// <summary>
    /// Passed as-is to the RtspStreamClient3 constructor. Nothing in this class assigns it, so it
    /// holds whatever a derived class set before OpenStream runs.
    /// </summary>
    protected       string                          streamUrl;
    /// <summary>
    /// Built in each constructor and then given path, port, host and track selection again by
    /// OpenStream before every connect.
    /// </summary>
    protected       ArchiveStreamSettings           rtspConfig;

    /// <summary>
    /// Passed to every videoSource.Submit call, with its behaviour fixed by the flag given at
    /// construction.
    /// </summary>
    private readonly    VideoCodec2                    nalUnitValidator;
    /// <summary>
    /// Created anew on each PlaybackLoop call, together with soundSource. The packet callbacks use
    /// both, so they are null until PlaybackLoop has run.
    /// </summary>
    private             VideoStreamDecoder                  videoSource;
    private             AudioFrameDispatcher                  soundSource;

    /// <summary>
    /// ctor()
    /// </summary>
    protected CameraStreamBase4
        (ConnectionParameters       conParams,
         ArchiveSubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The archive constructor builds the settings from the connection parameters only and
        // fixes the video format to MPEG4. Its validator always gets false.
        this.rtspConfig                             = new ArchiveStreamSettings(conParams);
        this.rtspConfig.VideoFormat                 = Gardalor.Config.VideoStreamFormats.MPEG4;

        this.nalUnitValidator                       = new NalUnitValidator
            (false);
    }

    /// <summary>
    /// ctor()
    /// </summary>
    protected CameraStreamBase4
        (
        ConnectionParameters    conParams,
        SubStreamParameters     subParams)
        : base(conParams, subParams)
    {
        this.rtspConfig                             = new ArchiveStreamSettings(conParams, subParams);

        // Validation stays off unless the usenalunitvalidation setting is true.
        var     useNalUnitValidation                = this.GetSetting("usenalunitvalidation", false);
        this.nalUnitValidator                       = new NalUnitValidator(useNalUnitValidation);
    }

    /// <summary>
    /// подключение к камере
    /// </summary>
    protected
        override
            bool OpenStream(
                CancellationToken   token)
    {
        try
        {
            // All four settings are applied on each call, so a reconnect picks up changed
            // connection fields.
            this.rtspConfig.SetPath      (this.auxiliaryText);
            this.rtspConfig.SetPort      (this.port);
            this.rtspConfig.SetHost      (this.ipAddress);
            // Audio tracks are requested only when sound is on for the connection.
            this.rtspConfig.SetStreamType
                (
                    this.conParams.IsSoundOn
                        ? Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoAndSoundTracks
                        : Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoTracksOnly);

            // ChannelNum is one-based, and the client gets the zero-based index, so channel 1
            // becomes 0.
            this.streamSession   = new RtspStreamClient3(this.streamUrl, conParams.ChannelNum - 1, this.rtspConfig, this.DeviceConnector);

            return
                this.streamSession.Connect();
        }
        catch (Exception e)
        {
            // Any exception during setup or connect is logged and reported as a failed open
            // instead of propagating.
            Logger.Log($"Неудачное установление соединения с камерой.\n{e}");
            return false;
        }
    }

    /// <summary>
    /// отключение от камеры
    /// </summary>
    protected
        override
            void ClearSources()
    {
        try
        {
            if (this.streamSession       !=  null)
            {
                // If Disconnect throws, the field keeps its reference and the exception is logged,
                // so the next call tries to disconnect again.
                this.streamSession.Disconnect();
                // Cleared so a repeated ClearSources does nothing.
                this.streamSession       =   null;
            }                                          
        }
        catch   (Exception      e)
        {
            ErrorLogger.LogError(e, "5CDE8FB4-A390-4867-ABCE-6B8132E6758C");
        }
    }

    protected
        override
            void PlaybackLoop(
                CancellationToken   token)
        {
            // Both sources and their handlers are set up before StartReceiving, so the packet
            // callbacks find them ready.
            this.videoSource    = new VideoStreamDecoder(this.memoryManager);
            this.videoSource.FrameReceived    += this.OnVideoFrame;

            this.soundSource    = new AudioFrameDispatcher(this.memoryManager);
            this.soundSource.FrameReceived   += this.PushSoundFrame;

            // If the session is not an RtspStreamClient3, for example null after ClearSources,
            // receiving never starts and the method returns at once.
            var client = this.streamSession as RtspStreamClient3;

            if (client != null)
            {
                client.StartReceiving(
                    this.OnVideoPacket,
                    this.OnAudioPacket,
                    token);
            }
        }

    /// <summary>
    /// Событие - получение видеокадра
    /// </summary>
    /// <param name="frame">видеокадр</param>
    protected
        virtual
            void OnVideoFrame(
                       Gardalor.Frames.Video.RawVideoFrame  frame)
    {
        // Derived classes can override this to adjust or pace a decoded frame before it reaches
        // the base stream.
        base.PushFrame(frame);
    }

    /// <summary>
    /// обработка видеоданных
    /// </summary>
    protected
        virtual
            void OnVideoPacket(
                byte[]              data,
                NvrMediaFrame       frame)
    {
        // Empty video data is thrown as a stream error to whoever invoked the callback. Empty
        // audio, by contrast, is dropped.
        if (data == null || data.Length == 0)
        {
            throw new SubStreamException("3BAE1A53-81E2-4B74-B428-9F3502D98F53");
        }

        // For video only the bytes go to the decoder, and the frame metadata is not used here.
        this.videoSource.Submit(data,         true,                  this.nalUnitValidator);
    }

    /// <summary>
    /// обработка аудиоданных
    /// </summary>
    protected
        virtual
            void OnAudioPacket(
                byte[]                                      data,
                NvrMediaFrame                               frame)
        {
            // Null or empty audio, or a missing frame header, is skipped without error.
            if (data == null || data.Length == 0 || frame == null)
            {
                return;
            }

            // FrameCode selects the codec. PCM maps to G711UCodec, G711A to G711ACodec, and any
            // other value throws UnsupportedException. A new codec object is made for each packet.
            var     type    = (Ltv_0840_AudioCodecType)frame.FrameCode;
            CodecBase    audioProt = null;

            switch (type)
            {
                case Ltv_0840_AudioCodecType.PCM:

                    audioProt   = new G711UCodec();

                    break;

                case Ltv_0840_AudioCodecType.G711A:

                    audioProt   = new G711ACodec();

                    break;

                default:
                    {
                        throw new Basic.Exceptions.UnsupportedException("Неизвестный звуковой кодек");
                    }
            }

            this.soundSource.PushPayload(data, audioProt);
        }

    /// <summary>
    /// Событие - получение звукового фрейма
    /// </summary>
    /// <param name="frame">звуковой кадр</param>
    protected
        override
            void PushSoundFrame(
                RawSoundFrame                   frame)
    {
        // Once ClearSources has nulled the session, or if the session is another type, the frame
        // is dropped.
        var client = this.streamSession        as RtspStreamClient3;

        if (client != null)
        {
            client.SendAudioFrame(frame);
        }
    }
}
