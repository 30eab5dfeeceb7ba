/*
 * Holds the audio encoding settings for the packager: channel count, sample rate, bitrate, bits
 * per sample and two further integers. All are set once in the constructor and are read-only
 * afterwards.
 */
using System.Runtime.CompilerServices;

namespace SymeZo.Hls
{
    class HlsAudioStreamPackingOptions
	{
		public readonly int Bitpersample;
		public readonly int Bitrate;
		public readonly int Channels;
		public readonly int Reserverd1;
		public readonly int Reserverd2;
		public readonly int Samplerate;

		public HlsAudioStreamPackingOptions(int channels, int samplerate, int bitrate, int bitpersample, int reserverd1, int reserverd2)
		{
			this.Channels = channels;
			this.Samplerate = samplerate;
			this.Bitrate = bitrate;
			this.Bitpersample = bitpersample;
			this.Reserverd1 = reserverd1;
			this.Reserverd2 = reserverd2;
		}
	}
}
