/*
 * Provides an audio stream from the device over HTTP. The constructor takes the host and port from
 * the connection address and builds the audio URL. OpenStream creates a reader and connects it.
 * PlaybackLoop starts a sound assembler that passes finished frames to PushFrame, then starts
 * receiving with only the audio and audio-header callbacks. Header chunks replace audioInfo. Each
 * later audio chunk reads the most recently stored header to choose its sample rate and codec
 * format, so a header has to be stored before audio can be decoded.
 */
using System;
using System.Windows;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Net;
using MideDor.DevCon.Vidigi.Basic.Video;
using VideoStreamReader = VdgClient;
using AudioHeader = AudioPacketHeader2;

public class CorumAudioStream : FrameProviderBase9
{
    /// <summary>
    /// A new assembler is created on every PlaybackLoop call, and its FrameReceived event forwards
    /// assembled frames to PushFrame.
    /// </summary>
    private SoundFrameAssembler soundAssembler;
    protected VideoStreamReader mediaStream;
    /// <summary>
    /// The last header parsed by OnAudioHeaderChunk; OnAudioChunk reads its rate, codec type,
    /// channel count and bits per sample.
    /// </summary>
    protected AudioHeader audioInfo;

    public CorumAudioStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // When the address has no IP part, the whole address string is used as the host.
        ipAddress =
            NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.IpAddress,
                                                        conParams.Address);
        // The port falls back to "80" when the address has none; Int32.Parse throws if the port
        // part is not numeric.
        port =
            Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address,
                                                                    Basic.Utils.Network.AddressPart.Port,
                                                                    "80"));

        auxiliaryText =
            "/GetStream.cgi?Audio=0";

        auxiliaryLabel = String.Format("http://{0}:{1}{2}", ipAddress,
                                    port,
                                    auxiliaryText);
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        // The sound setting only changes the requested stream type; every other reader argument is
        // the same in both branches.
        if (conParams.IsSoundOn)
        {
            mediaStream = new VideoStreamReader(
                Credentials,
                ipAddress,
                port,
                auxiliaryLabel,
                conParams.IsNarrow,
                MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video.VdgStreamType.VideoAndAudio,
                new byte[] { 0x04 });
        }
        else
        {
            mediaStream = new VideoStreamReader(
                Credentials,
                ipAddress,
                port,
                auxiliaryLabel,
                conParams.IsNarrow,
                MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video.VdgStreamType.VideoOnly,
                new byte[] { 0x04 });
        }

        // The base class receives the outcome of Connect as the result of the open.
        return this.mediaStream.Connect();
    }

    protected override void ClearSources()
    {
        try
        {
            // Once the reader has been cancelled it is set to null, so a second call finds nothing
            // to cancel.
            if (mediaStream != null)
            {
                mediaStream.Cancel();
                mediaStream = null;
            }
        }
        catch (Exception)
        {
            // If Cancel throws, the reference is still dropped before the exception is rethrown,
            // so the next open builds a fresh reader.
            mediaStream = null;
            throw;
        }
    }

    protected override void PlaybackLoop(System.Threading.CancellationToken token)
    {
        soundAssembler = new SoundFrameAssembler(memoryManager);
        soundAssembler.FrameReceived += PushFrame;


        // The video and motion callbacks are passed as null, so only audio data and audio headers
        // reach this class; the token allows the receive to be cancelled.
        mediaStream.StartReceiving(
            null,
            OnAudioChunk,
            OnAudioHeaderChunk,
            null,
            token);
    }

    private void OnAudioChunk(byte[] b)
    {
        Int32 iSampleRate;
        // Maps the header's rate code to Hz; for example, _22_5K gives 22050. An unknown code
        // throws ParsingException and the chunk is not pushed.
        switch ((ucAudioRate)audioInfo.AudioRate)
        {
            case ucAudioRate._8K:
                iSampleRate = 8000;
                break;
            case ucAudioRate._16K:
                iSampleRate = 16000;
                break;
            case ucAudioRate._22_5K:
                iSampleRate = 22050;
                break;
            case ucAudioRate._32K:
                iSampleRate = 32000;
                break;
            case ucAudioRate._44_1K:
                iSampleRate = 44100;
                break;
            case ucAudioRate._48K:
                iSampleRate = 48000;
                break;
            default:
                throw new Basic.Exceptions.ParsingException("Неизвестная частота дискретизации");
        }

        if (audioInfo.CodecType == 0x01)//G.711 PCM
        {//G.711 PCM
            soundAssembler.PushPayload(b, new PcmAudioFormat(iSampleRate, (int)audioInfo.Channels, (int)audioInfo.BitsPerSample, Gardalor.Frames.Sound.GBitOrder.Normal));
        }
        else if (audioInfo.CodecType == 0x04)//MS_ADPCM
        {// MS_ADPCM
            // Codec code 0x04 is always rejected with UnsupportedException.
            throw new Basic.Exceptions.UnsupportedException("Кодек MSADPCM не реализован");
        }
        else if (audioInfo.CodecType == 0x05)
        {
            // Note the argument order: ImaAdpcmFormat takes the bit order before the channel
            // count, unlike PcmAudioFormat.
            soundAssembler.PushPayload(b,
                                        new ImaAdpcmFormat(iSampleRate,
                                                                  Gardalor.Frames.Sound.GBitOrder.Normal, (int)audioInfo
                                                                           .Channels, (int)audioInfo.BitsPerSample));
        }
        else if (audioInfo.CodecType == 0x02)
        {
            // Codec 0x02 uses BasicSoundFormat, which receives none of the header's rate, channel
            // or bit values.
            soundAssembler.PushPayload(b, new BasicSoundFormat());
        }
        else
        {
            // Any codec code not handled above throws, so the chunk is dropped.
            throw new Basic.Exceptions.UnsupportedException("Неизвестный тип аудиокодека: " + audioInfo.CodecType);
        }
    }

    private void OnAudioHeaderChunk(byte[] b)
    {
        // Null or empty header chunks are ignored, so the previously stored audioInfo remains in
        // effect.
        if (b == null ||
            b.Length <= 0)
        {
            return;
        }

        audioInfo = new AudioHeader(b, 0, b.Length);
    }
}
