using System.Runtime.InteropServices;

/// <summary>
/// The format of PCM sound (WAVEFORMATEX): rate, sample size and channels, with the block size and byte rate that
/// follow from them. The sound output device is opened with it, in this field order.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 2)]
public class WaveFormat
{
	private const short PcmFormatTag = 1;

	public short wFormatTag;
	public short nChannels;
	public int nSamplesPerSec;
	public int nAvgBytesPerSec;
	public short nBlockAlign;
	public short wBitsPerSample;
	public short cbSize;

	public WaveFormat(int rate, int bits, int channels)
	{
		wFormatTag = PcmFormatTag;
		nChannels = (short)channels;
		nSamplesPerSec = rate;
		wBitsPerSample = (short)bits;
		cbSize = 0;
		nBlockAlign = (short)(channels * (bits / 8));
		nAvgBytesPerSec = nSamplesPerSec * nBlockAlign;
	}
}
