/*
 * Opens an HTTP audio stream from a camera and turns its chunks into sound frames. The constructor
 * derives the host, port and a fixed audio path from the connection address. OpenStream builds a
 * VideoStreamReader on that URL and opens it. AttachHandlers, which needs Reader to be set, wires
 * the reader's audio-header and audio-data callbacks into this class. Each header chunk replaces
 * the stored AudioHeader, and each data chunk is decoded using the most recent header. OnAudioData
 * reads AudioHeader, so a header chunk must arrive before the first data chunk.
 */
using System;

using MideDor.DevCon.Vidigi.Basic.Video;
using Basic.Data;
using Basic.Exceptions;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Basic.ProcessingQueue;
using Basic.Utils.Network;

public class AudioStreamProvider2 : FrameProviderBase9
{
    #region Fields
    /// <summary>
    /// Codec codes compared against AudioHeader.AudioType in OnAudioData; any other value reaches
    /// the unknown-codec exception.
    /// </summary>
    private const byte AudioTypeG711Pcmu = 1;
    private const byte AudioTypeAmr = 2;
    private const byte AudioTypeMsAdpcm = 4;
    private const byte AudioTypeImaAdpcm = 5;

    private SoundFrameAssembler soundAssembler;
    protected VideoStreamReader Reader;
    protected AudioHeader AudioHeader;
    #endregion

    #region Methods

    public AudioStreamProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The whole address is passed as the default for the host part, and "80" as the default
        // for the port; int.Parse throws if the port text is not numeric.
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path = "/GetStream.cgi?Audio=0";
        ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);
    }
	        
    protected override bool OpenStream()
    {
        // The two branches differ only in the stream type requested from the reader.
        if (conParams.IsSoundOn)
            Reader = new VideoStreamReader
                            (
                                CameraCredentials, 
                                Host, 
                                Port, 
                                ContentBase, 
                                conParams.IsNarrow, 
                                VdgStreamType.VideoAndAudio, 
                                new byte[] { 4 }
                            );
        else
            Reader = new VideoStreamReader
                            (
                                CameraCredentials,
                                Host,
                                Port,
                                ContentBase,
                                conParams.IsNarrow,
                                VdgStreamType.VideoOnly,
                                new byte[] { 4 }
                            );

        return Reader.Open();
    }

    protected override void CloseStream()
    {
        // Reader is cleared even when Close throws, so a later call does not close the same reader
        // again; the exception is still rethrown.
        try
        {
            if (Reader != null)
            {
                Reader.Close();
                Reader = null;
            }
        }
        catch (Exception)
        {
            Reader = null;
            throw;
        }
    }

    protected override void AttachHandlers()
    {
        // A new assembler is built on each attach from the base class's ReferencedBytes, and its
        // finished frames go to OnSoundFrame.
        soundAssembler = new SoundFrameAssembler(ReferencedBytes);
        soundAssembler.FrameReady += OnSoundFrame;

        // Only the audio-data and audio-header callbacks are registered; the other two slots are
        // passed as null.
        Reader.SetHandlers(null, OnAudioData, OnAudioHeader, null);
    }

    private void OnAudioData(ByteDataChunk b)
    {
        // Null or empty chunks are dropped before AudioHeader is read.
        if (b == null || b.Length <= 0)
            return;

        int SampleRate;
        // Maps the header's rate code to a rate in hertz; for example _22_5K gives 22050. Any
        // unlisted code throws a ParsingException.
        switch ((ucAudioRate)AudioHeader.SampleRateCode)
        {
            case ucAudioRate._8K:          SampleRate = 8000; break;
            case ucAudioRate._16K:         SampleRate = 16000; break;
            case ucAudioRate._22_5K:       SampleRate = 22050; break;
            case ucAudioRate._32K:         SampleRate = 32000; break;
            case ucAudioRate._44_1K:       SampleRate = 44100; break;
            case ucAudioRate._48K:         SampleRate = 48000; break;
            default:
                throw new ParsingException("Неизвестная частота дискретизации");
        }

        // A new decoder or format object is built for every chunk from the current header. MSADPCM
        // throws, and AMR takes no rate, channel or bit-depth settings.
        if (AudioHeader.AudioType == AudioTypeG711Pcmu)
            soundAssembler.Push(b,
                new PcmAudioDecoder(SampleRate, AudioHeader.Channels, AudioHeader.BitsPerSample, GBitOrder.LowHigh));
        else if (AudioHeader.AudioType == AudioTypeMsAdpcm)
            throw new UnsupportedException("Кодек MSADPCM не реализован");
        else if (AudioHeader.AudioType == AudioTypeImaAdpcm)
            soundAssembler.Push(b,
                new BigEndianAudioPayload(SampleRate, GBitOrder.LowHigh, AudioHeader.Channels, AudioHeader.BitsPerSample));
        else if (AudioHeader.AudioType == AudioTypeAmr)
            soundAssembler.Push(b, new BasicSoundFormat());
        else
            throw new UnsupportedException("Неизвестный тип аудиокодека: " + AudioHeader.AudioType);
    }

    private void OnAudioHeader(ByteDataChunk b)
    {
        if (b == null || b.Length <= 0)
            return;
        // Replaces the previous header, so chunks that follow are decoded with the newest
        // settings.
        AudioHeader = new AudioHeader(b.Buffer, b.BeginOffset, b.Length);
    }
    #endregion
}
