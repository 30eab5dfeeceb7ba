/*
 * Streams from a camera's `/GetStream.cgi` over HTTP through HttpMjpegReader. It asks for video
 * with audio or video only, depending on IsSoundOn. RunStream registers two callbacks.
 * OnAudioHeader stores the latest decoded AudioPacketHeader2, and OnAudioData reads it to pick a
 * sample rate and codec. OnAudioData then builds a sound frame, publishes it and hands it to base
 * processing. Because OnAudioData reads AudioHeader without a null check, a header must arrive
 * before the first audio data.
 */
using System;
public class VdgStreamProvider : FrameProviderBase3
{
    protected HttpMjpegReader Client;
    protected AudioPacketHeader2 AudioHeader;

    public VdgStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool PrepareStream(System.Threading.CancellationToken token)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        // Parsed with int.Parse, so a non-numeric port part throws.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        // The query string is fixed. The audio choice is carried by the stream type passed to
        // HttpMjpegReader.
        Path2 = "/GetStream.cgi?Audio=0";
        ContentBase = String.Format("http://{0}:{1}{2}", host, port, Path2);
        if (conParams.IsSoundOn)
        {
            // The two branches differ only in the VdgStreamType argument.
            Client = new HttpMjpegReader(Credentials2, host, port, ContentBase, conParams.IsNarrow, MideDor.DevCon.Novus.Models.Video.VdgStreamType.VideoAndAudio, new byte[] { 0x04 });
        }
        else
        {
            Client = new HttpMjpegReader(Credentials2, host, port, ContentBase, conParams.IsNarrow, MideDor.DevCon.Novus.Models.Video.VdgStreamType.VideoOnly, new byte[] { 0x04 });
        }
        // PrepareStream succeeds exactly when Connect reports success.
        return Client.Connect();
    }

    protected override void ReleaseClient()
    {
        // Client is cleared even when Disconnect throws, and the exception is then rethrown. A
        // later call therefore does not retry the same object.
        try
        {
            if (Client != null)
            {
                Client.Disconnect();
                Client = null;
            }
        }
        catch (Exception)
        {
            Client = null;
            throw;
        }
    }

    protected override void RunStream(System.Threading.CancellationToken token)
    {
        // Only the audio data and audio header handlers are supplied; the other two callback slots
        // are null.
        Client.StartReceiving(null, OnAudioData, OnAudioHeader, null, token);
    }

    private void OnAudioData(byte[] data)
    {
        if (data == null || data.Length == 0)
            return;
        int sampleRate;
        // AudioRate is the low 7 bits of header byte 20, cast to the rate enum. For example,
        // _22_5K maps to 22050 Hz, and any unmatched value throws.
        switch ((MideDor.DevCon.Novus.Models.Video.ucAudioRate)AudioHeader.AudioRate)
        {
            case MideDor.DevCon.Novus.Models.Video.ucAudioRate._8K:
                sampleRate = 8000;
                break;
            case MideDor.DevCon.Novus.Models.Video.ucAudioRate._16K:
                sampleRate = 16000;
                break;
            case MideDor.DevCon.Novus.Models.Video.ucAudioRate._22_5K:
                sampleRate = 22050;
                break;
            case MideDor.DevCon.Novus.Models.Video.ucAudioRate._32K:
                sampleRate = 32000;
                break;
            case MideDor.DevCon.Novus.Models.Video.ucAudioRate._44_1K:
                sampleRate = 44100;
                break;
            case MideDor.DevCon.Novus.Models.Video.ucAudioRate._48K:
                sampleRate = 48000;
                break;
            default:
                throw new Exception("Неизвестная частота дискретизации");
        }
        // The rate is resolved before the codec, so even G.711 data needs a known rate. Codec 1
        // builds a PCM frame and 5 an IMA frame, both with channels and bits from the header.
        // Codec 2 builds a G.711 mu-law frame from the bytes alone, and 4 and any other value
        // throw.
        Gardalor.Frames.Sound.RawSoundFrame frame = null;
        if (AudioHeader.CodecType == 1)
            frame = new Gardalor.Frames.Sound.RawPCMFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), sampleRate, AudioHeader.Channels, AudioHeader.BitsPerSample, default(Gardalor.Frames.Sound.GBitOrder));
        else if (AudioHeader.CodecType == 4)
            throw new Exception("Кодек MSADPCM не реализован");
        else if (AudioHeader.CodecType == 5)
            frame = new Gardalor.Frames.Sound.RawIMAFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), sampleRate, AudioHeader.Channels, AudioHeader.BitsPerSample, default(Gardalor.Frames.Sound.GBitOrder));
        else if (AudioHeader.CodecType == 2)
            frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        else
            throw new Exception("Неизвестный тип аудиокодека: " + AudioHeader.CodecType);
        // The frame is first published through the static method, then processed by the base
        // class.
        FrameProviderBase3.PublishRawFrame(frame);
        base.ProcessFrame(frame);
    }

    private void OnAudioHeader(byte[] data)
    {
        if (data == null || data.Length == 0)
            return;
        // Each header replaces the previous one and is parsed from offset 0, so `data` needs at
        // least 21 bytes.
        AudioHeader = new AudioPacketHeader2(data, 0, data.Length);
    }

    /// <summary>
    /// PrepareStream sets Path2 directly, so neither path getter supplies a path here.
    /// </summary>
    protected override string GetPrimaryPath()
    {
        return null;
    }

    protected override string GetSecondaryPath()
    {
        return null;
    }
}
