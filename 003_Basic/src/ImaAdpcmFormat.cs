/*
 * Describes an IMA ADPCM audio format by sample rate, sample width, channel count and bit order,
 * all fixed once built.
 */
using System.Xml.Serialization;

using Gardalor.Frames.Sound;
using Gardalor.Config;

public class ImaAdpcmFormat : CodecBase
{
    public readonly int SampleRate;
    public readonly int BitsPerSample;
    public readonly int Channels;
    public readonly GBitOrder BitOrder;

    public static string FormatName
    {
        get { return "IMA"; }
    }

    /// <summary>
    /// The defaults give 8000 Hz mono at 16 bits per sample, and only the rate and bit order can be
    /// chosen here.
    /// </summary>
    public ImaAdpcmFormat(int sampleRate = 8000, GBitOrder bitOrder = 0)
    {
        SampleRate = sampleRate;
        BitsPerSample = 16;
        Channels = 1;
        BitOrder = bitOrder;
    }

    public ImaAdpcmFormat(int sampleRate, GBitOrder bitOrder, int bitsPerSample, int channels)
    {
        SampleRate = sampleRate;
        BitsPerSample = bitsPerSample;
        Channels = channels;
        BitOrder = bitOrder;
    }
}
