/*
 * Decodes sound frames, normalizes the PCM to 8000 Hz, 16-bit, mono, and re-encodes it.
 * GetSoundFragment always outputs G711U, and ConvertSoundFragment outputs a requested format. A
 * separate decoding cluster turns synthesized PCM silence into a decoded frame matching a given
 * sound's rate, depth and channels. Several fields are reused across calls: the two resamplers are
 * reconfigured before each use, and the lazily created G711U encoder and the block aligner serve
 * every GetSoundFragment call. The silence frames are numbered from a per-instance counter under
 * one sequence id. Dispose releases both decoding clusters.
 */
using System;

using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;
using Gardalor.Util;

public class SoundConverter : IDisposable, ISoundConverter
{
    private readonly SyncDecodingCluster _soundDecodersPool;
    /// <summary>
    /// Used only for generated silence, which keeps those frames out of the cluster that decodes
    /// the real input frames.
    /// </summary>
    private readonly SyncDecodingCluster _silenceDecodersPool;
    private SoundEncoder _soundEncoder;
    /// <summary>
    /// Incremented once per silence frame; with _sequenceId it gives each generated frame a
    /// distinct FrameId.
    /// </summary>
    private long _rawSoundFramesSeqNum;
    private readonly SoundResampler _soundResampler = new SoundResampler();
    /// <summary>
    /// A second resampler so that the G711U path and the format-selectable path each configure
    /// their own.
    /// </summary>
    private readonly SoundResampler _soundResampler2 = new SoundResampler();
    /// <summary>
    /// Cuts the G711U encoder output using the G711U frame granularity, and is shared by every
    /// GetSoundFragment call.
    /// </summary>
    private readonly BlocksReader _encodedSoundAlign = new BlocksReader(RawG711UFrame.Granularity());
    private readonly Guid _sequenceId = Guid.NewGuid();
    
    public SoundConverter(IDecoderFactory decodersFactory, IChannelsConfigReader channelsConfigReader)
    {
        if (decodersFactory == null)
            throw new ArgumentNullException("decodersFactory");
        if (channelsConfigReader == null)
            throw new ArgumentNullException("channelsConfigReader");

        _soundDecodersPool = new SyncDecodingCluster(decodersFactory, channelsConfigReader, false);
        _silenceDecodersPool = new SyncDecodingCluster(decodersFactory, channelsConfigReader, false);
    }

    public IReferencedBytes GetSoundFragment(FrameRef soundFrameRef)
    {
        // Only the frame wrapper's sound check is applied; the frame's encoding format is not
        // checked here.
        if (!RawFramesExtensions.IsSoundFrame(soundFrameRef.FrameWrapper))
            throw new ArgumentException(@"soundFrameRef");

        var sound = _soundDecodersPool.DecodeSoundFrame(soundFrameRef);

        // A frame that fails to decode yields null rather than an exception.
        if (sound == null)
            return null;

        return getEncodedSoundBytesInG711U(sound);
    }

    public IReferencedBytes ConvertSoundFragment(FrameRef soundFrameRef, FrameEncodingFormats soundFormat)
    {
        if (!RawFramesExtensions.IsSoundFrame(soundFrameRef.FrameWrapper))
            throw new ArgumentException(@"soundFrameRef");

        var sound = _soundDecodersPool.DecodeSoundFrame(soundFrameRef);

        if (sound == null)
            return null;

        return getEncodedSoundBytes(sound, soundFormat);
    }

    public DecodedSoundFrame CreateSilence(DecodedSoundFrame sound, double durationMs)
    {
        // The byte count is duration times rate times channels times bytes per sample. For
        // example, 20 ms at 8000 Hz, mono, 16 bits gives 20 * 8000 * 1 * 16 / 8 / 1000 = 320
        // bytes, truncated toward zero.
        var soundBytesCount = (int)(durationMs * sound.SamplesPerSecond * sound.Channels * sound.BitsPerSample / 8.0 / 1000.0);
        ReusableArray<byte> silenceData;

        switch (sound.BitsPerSample)
        {
            case 8:
                silenceData = new ReusableArray<byte>(new byte[soundBytesCount]);
                for (int i = 0, size = silenceData.Length; i < size; i++)
                    silenceData.Data[i] = 127;
                break;
            case 16:
                // Integer division then multiplication rounds the count down to an even number, so
                // the buffer holds whole 16-bit samples; for example, 321 becomes 320.
                silenceData = new ReusableArray<byte>(new byte[soundBytesCount / 2 * 2]);
                for (int i = 0, size = silenceData.Length; i < size; i++)
                    silenceData.Data[i] = 255;
                break;
            default:
                // Any bit depth other than 8 or 16 produces no silence and returns null.
                return null;
        }

        // The PCM frame copies the rate, depth and channels of the reference sound so the decoded
        // silence matches it.
        var rawSoundFrame = RawFrameWrapper.CreateFromRawFrame(new RawPCMFrame(new ByteArrayReference(silenceData), sound.SamplesPerSecond, sound.BitsPerSample, sound.Channels, GBitOrder.BigEndian));

        rawSoundFrame.Id = new FrameId
        {
            SeqId = _sequenceId,
            NumInSeq = _rawSoundFramesSeqNum++,
        };

        // Each silence frame gets a fresh Guid in its FrameRef.
        var frameRef = new FrameRef(rawSoundFrame, Guid.NewGuid());

        return _silenceDecodersPool.DecodeSoundFrame(frameRef);
    }

    private IReferencedBytes getEncodedSoundBytesInG711U(DecodedSoundFrame sound)
    {
        var info = sound;
        byte[] es;

        // Input already at 8000 Hz, 16-bit, mono skips the resampler and uses the decoded bytes
        // directly.
        if (info.SamplesPerSecond == 8000 && info.BitsPerSample == 16 && info.Channels == 1)
        {
            es = info.Data;
        }
        else
        {
            _soundResampler.SetConversion(info.SamplesPerSecond, info.BitsPerSample, info.Channels, 8000, 16, 1);
            _soundResampler.Convert(info.Data, out es);
        }

        // Created once on first use and then reused by every later call on this instance.
        if (_soundEncoder == null)
            _soundEncoder = new G711UEncoder(8000, 0);

        // Only the first encoded frame is used, and it is cast to RawFrame to reach its undecoded
        // bytes.
        var encodedSound = ((RawFrame)_soundEncoder.Encode(new RawPCMFrame(ByteArrayFactory.Create(es), 8000, 16, 1, GBitOrder.BigEndian))[0]).UndecodedRefData;

        return ByteArrayFactory.Create(_encodedSoundAlign.ProcessData(encodedSound.Buffer, encodedSound.Offset, encodedSound.Length));
    }

    private IReferencedBytes getEncodedSoundBytes(DecodedSoundFrame sound, FrameEncodingFormats soundFormat)
    {
        var info = sound;
        byte[] es;
        if (info.SamplesPerSecond == 8000 && info.BitsPerSample == 16 && info.Channels == 1)
        {
            es = info.Data;
        }
        else
        {
            _soundResampler2.SetConversion(info.SamplesPerSecond, info.BitsPerSample, info.Channels, 8000, 16, 1);
            _soundResampler2.Convert(info.Data, out es);
        }

        SoundEncoder encoder;
        // G711A, Pcm and ImaAdpcm get their own encoders. Any other format, G711U included, falls
        // back to the G711U encoder. A new encoder is built on every call.
        switch (soundFormat)
        {
            case FrameEncodingFormats.G711A: encoder = new G711AEncoder(8000, 0); break;
            case FrameEncodingFormats.Pcm: encoder = new PCMEncoder(8000, 16, 1, 0); break;
            case FrameEncodingFormats.ImaAdpcm: encoder = new IMAEncoder(Gardalor.Frames.Sound.GBitOrder.BigEndian, 0); break;
            default: encoder = new G711UEncoder(8000, 0); break;
        }

        var encodedSounds = encoder.Encode(new RawPCMFrame(ByteArrayFactory.Create(es), 8000, 16, 1, GBitOrder.BigEndian));
        // A null encode result returns null. Otherwise only the first encoded frame's bytes are
        // returned, and this path skips the block alignment used for G711U.
        if (encodedSounds == null)
            return null;

        return encodedSounds[0].UndecodedRefData;
    }

    public void Dispose()
    {
        // Disposes only the two decoding clusters created in the constructor.
        _soundDecodersPool.Dispose();
        _silenceDecodersPool.Dispose();
    }
}
