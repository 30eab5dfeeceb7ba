/*
 * Receives an audio-only stream from a camera and feeds its payloads to a frame dispatcher. The
 * constructor derives the host, the port and a request URL from the connection address. OpenStream
 * builds and connects the receiver. PlaybackLoop creates the dispatcher, forwards its frames to
 * PushFrame and starts receiving with two callbacks. CheckAudioFormat stores each parsed header in
 * audioPacket, and ReceiveAudioData reads that header to choose the sample rate and codec, so a
 * header must arrive before the first payload.
 */
using System;
using System.Threading;
using Basic.Data;
using Basic.Exceptions;
using Gardalor.Frames.Sound;
using MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video;

public class AudioStreamProvider5 : CameraStreamBase
{
    /// <summary>
    /// Created anew in every PlaybackLoop run, so a frame subscription lasts only for that run.
    /// </summary>
    private AudioFrameDispatcher decoder;
    protected VdgStreamReceiver streamClient;
    /// <summary>
    /// Holds the most recent header parsed by CheckAudioFormat and stays null until the first
    /// header arrives.
    /// </summary>
    protected ExtendedFrameHeader audioPacket;

    public AudioStreamProvider5(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.IpAddress, conParams.Address);
        // int.Parse throws FormatException if the returned port text is not numeric.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

        auxiliaryText = "/GetStream.cgi?Audio=0";
        auxiliaryLabel = $"http://{ipAddress}:{port}{auxiliaryText}";
    }

    protected override bool OpenStream(CancellationToken b)
    {            
        // This must run before PlaybackLoop, which uses the streamClient created here, and the
        // result of Connect is returned as the open result.
        streamClient = new VdgStreamReceiver(Credentials, ipAddress, port, auxiliaryLabel, conParams.IsNarrow,
            VdgStreamType.AudioOnly, new byte[] { 4 });
        return streamClient.Connect();
    }

    protected override void ClearSources()
    {
        try
        {
            if (streamClient != null)
            {
                streamClient.Cancel();
                streamClient = null;
            }
        }
        catch (Exception)
        {
            streamClient = null;
            // The client is dropped before rethrowing so a later ClearSources will not try to
            // disconnect it again.
            throw;
        }
    }

    protected override void PlaybackLoop(CancellationToken b)
    {
        decoder = new AudioFrameDispatcher(memoryManager);
        decoder.FrameReceived += PushFrame;
        // Passes ReceiveAudioData and CheckAudioFormat as the second and third callbacks, leaves
        // the other two null, and passes the cancellation token on.
        streamClient.StartReceiving(null, ReceiveAudioData, CheckAudioFormat, null, b);
    }

    private void ReceiveAudioData(byte[] o)
    {
        int frequency;
        // The header's rate code maps to a frequency in Hz, for example _22_5K gives 22050. An
        // unknown code throws ParsingException before any payload is pushed.
        switch ((ucAudioRate)this.audioPacket.AudioRate)
        {
            case ucAudioRate._8K:
                frequency = 8000;
                break;
            case ucAudioRate._16K:
                frequency = 16000;
                break;
            case ucAudioRate._22_5K:
                frequency = 22050;
                break;
            case ucAudioRate._32K:
                frequency = 32000;
                break;
            case ucAudioRate._44_1K:
                frequency = 44100;
                break;
            case ucAudioRate._48K:
                frequency = 48000;
                break;
            default:
                throw new ParsingException("Неизвестная частота дискретизации");
        }
        // Only PCM (1) and IMA ADPCM (5) take the header's frequency, channels and bits per
        // sample. G711U (2) and G726 (7, 8) ignore them, but the rate switch above still runs
        // first and can still throw. Types 7 and 8 differ only in the first G726Codec argument,
        // 24000 versus 32000.
        if (this.audioPacket.CodecType == 1)
            decoder.PushPayload(o, new PcmAudioFormat(frequency, (int)audioPacket.Channels, (int)audioPacket.BitsPerSample, GBitOrder.BigEndian));
        else if (this.audioPacket.CodecType == 4)
            throw new UnsupportedException("Кодек MSADPCM не реализован");
        else if (this.audioPacket.CodecType == 5)
            decoder.PushPayload(o, new ImaAdpcmFormat(frequency, GBitOrder.BigEndian, (int)audioPacket.Channels, (int)audioPacket.BitsPerSample));
        else if (audioPacket.CodecType == 2)
            decoder.PushPayload(o, new G711UCodec());
        else if (audioPacket.CodecType == 7)
            decoder.PushPayload(o, new G726Codec(24000, GBitOrder.LittleEndian, 8000));
        else if (audioPacket.CodecType == 8)
            decoder.PushPayload(o, new G726Codec(32000, GBitOrder.LittleEndian, 8000));
        else
            throw new UnsupportedException("Неизвестный тип аудиокодека: " + audioPacket.CodecType);
    }

    private void CheckAudioFormat(byte[] o)
    {
        // Each call replaces the stored header, so later payloads are decoded with the newest one.
        this.audioPacket = new ExtendedFrameHeader(o, 0, o.Length);
    }    
}
