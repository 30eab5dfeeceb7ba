/*
 * Opens an HTTP stream from a camera at the host and port taken from the connection address,
 * asking for video only or video and audio depending on the sound setting, and turns its audio
 * packets into sound frames. The base class drives the calls: OpenStream creates and connects the
 * stream, ReceiveStream hands it the audio callbacks, and CloseStream cancels it. OnAudioHeader
 * stores each header it receives, and OnAudioData reads that stored header to choose the sample
 * rate and codec for the data that follows. A header therefore has to arrive before the audio data
 * it describes.
 */
using System;
using System.Threading;
using Basic.Utils.Network;
using MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;

public class CaldabexFrameProvider:FrameProviderBase3
{
    protected _ZoTENroHFKD2wLueTs4AifiPtHB Stream;
    protected PacketHeader4 AudioHeader;
    
    public CaldabexFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        :base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // When the address has no port part, "80" is parsed instead; a non-numeric port makes
        // Int32.Parse throw in the constructor.
        port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path2 = "/GetStream.cgi?Audio=0";
        ContentBase = String.Format("http://{0}:{1}{2}", host, port, Path2);
    }

    override protected bool OpenStream(CancellationToken b)
    {
        // The two branches differ only in the requested stream type.
        if (conParams.IsSoundOn)
        {
            Stream = new _ZoTENroHFKD2wLueTs4AifiPtHB(Credentials2, host, port, ContentBase, conParams.IsNarrow, VdgStreamType.VideoAndAudio, new byte[] { 4 });
        }
        else
        {
            Stream = new _ZoTENroHFKD2wLueTs4AifiPtHB(Credentials2, host, port, ContentBase, conParams.IsNarrow, VdgStreamType.VideoOnly, new byte[] { 4 });
        }
        // The result of Connect becomes the result of opening the stream.
        return Stream.Connect();
    }

    override protected void CloseStream()
    {
        try
        {
            if (Stream != null)
            {
                Stream.Cancel();
                Stream = null;
            }
        }
        catch (Exception)
        {
            // Stream is cleared even when Cancel throws, so a later CloseStream does not cancel it
            // again, and the exception is still rethrown to the caller.
            Stream = null;
            throw;
        }
    }

    override protected void ReceiveStream(CancellationToken b)
    {
        // Only the audio data and audio header handlers are registered; the other two slots get
        // null, and the token is passed through for cancellation.
        Stream.StartReceiving(null, OnAudioData, OnAudioHeader, null, b);
    }

    private void OnAudioData(byte[] b)
    {
        if (b == null || b.Length == 0)
            return;
        int sampleRate;
        // The stored header's Gain field is cast to ucAudioRate; any value outside the six cases
        // throws, so the packet is not published with a guessed rate.
        switch ((ucAudioRate)AudioHeader.Gain)
        {
            case ucAudioRate._8K:
                sampleRate = 8000;
                break;
            case ucAudioRate._16K:
                sampleRate = 16000;
                break;
            case ucAudioRate._22_5K:
                sampleRate = 22050;
                break;
            case ucAudioRate._32K:
                sampleRate = 32000;
                break;
            case ucAudioRate._44_1K:
                sampleRate = 44100;
                break;
            case ucAudioRate._48K:
                sampleRate = 48000;
                break;
            default:
                throw new Exception("Неизвестная частота дискретизации");
        }
        RawSoundFrame frame = null;
        // The header's Checksum field picks the codec: 1 gives PCM and 5 gives IMA, both taking
        // Layer and Priority as the two int arguments; 2 gives G.711 u-law; 4 and every other
        // value throw.
        if (AudioHeader.Checksum == 1)
            frame = new RawPCMFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(b), sampleRate, (int)AudioHeader.Layer, (int)AudioHeader.Priority, GBitOrder.LittleEndian);
        else if (AudioHeader.Checksum == 4)
            throw new Exception("Кодек MSADPCM не реализован");
        else if (AudioHeader.Checksum == 5)
            frame = new RawIMAFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(b), sampleRate, (int)AudioHeader.Layer, (int)AudioHeader.Priority, GBitOrder.LittleEndian);
        else if (AudioHeader.Checksum == 2)  //аудиокодек G.711 u - Law
            frame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(b));
        else
            throw new Exception("Неизвестный тип аудиокодека: " + AudioHeader.Checksum.ToString());
        // Each frame goes both to PublishRawFrame and to OnFrame.
        PublishRawFrame(frame);
        OnFrame(frame);
    }

    private void OnAudioHeader(byte[] b)
    {
        if (b == null || b.Length == 0)
            return;
        // Each new header replaces the previous one and applies to every later data packet.
        AudioHeader = new PacketHeader4(b, 0, b.Length);
    }

    /// <summary>
    /// Neither model nor firmware is reported; both getters return null.
    /// </summary>
    override protected string GetDeviceModel()
    {
        return null;
    }

    override protected string GetDeviceFirmware()
    {
        return null;
    }
}
