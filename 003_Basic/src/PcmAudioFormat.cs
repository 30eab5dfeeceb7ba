/*
 * Describes PCM audio by sample rate, sample width, channel count, optional frame size and a bit
 * order fixed at construction.
 */
using Gardalor.Frames.Sound;
using Gardalor.Config;

public class PcmAudioFormat : CodecBase
{
	public int SampleRate;
	public int BitsPerSample;
	public int Channels;
	public int FrameSize;
	public readonly GBitOrder BitOrder;

	public static string FormatName
	{
		get { return "PCM"; }
	}

	public PcmAudioFormat(int sampleRate, int bitsPerSample, int channels, GBitOrder bitOrder = 0)
	{
		SampleRate = sampleRate;
		BitsPerSample = bitsPerSample;
		Channels = channels;
		BitOrder = bitOrder;
	}

	/// <summary>
	/// The four-argument constructor leaves FrameSize at 0, while this one chains to it and then
	/// sets the frame size.
	/// </summary>
	public PcmAudioFormat(int sampleRate, int bitsPerSample, int channels, int frameSize, GBitOrder bitOrder = 0) : this(sampleRate, bitsPerSample, channels, bitOrder)
	{
		FrameSize = frameSize;
		BitOrder = bitOrder;
	}
}
