/*
 * Holds an audio frame's encoded bytes together with its sample rate, bit depth, channel count and
 * bitrate, and derives a wave format and a playback length from those values.
 */
using Gardalor;

namespace Gardalor.Sound
{
	public abstract class SoundFrame : DecodableFrame
	{
		public const int AdditionalDataElementsCount = 4;
		protected int samplesRate;
		protected int bitsPerSample;
		protected int channels;
		protected int bitrate;
		/// <summary>
		/// Length of the undecoded data at construction, or 0 when that data was null.
		/// </summary>
		public int PortionLength;

		public int BitsPerSample
		{
			get
			{
				return this.bitsPerSample;
			}
		}
		public int SamplesPerSecond
		{
			get
			{
				return this.samplesRate;
			}
		}
		public int Channels
		{
			get
			{
				return this.channels;
			}
		}
		public int Bitrate
		{
			get
			{
				return this.bitrate;
			}
		}
		/// <summary>
		/// A new WaveFormat is built on every read from the three stored values.
		/// </summary>
		public WaveFormat Format
		{
			get
			{
				return new WaveFormat(this.samplesRate, this.bitsPerSample, this.channels);
			}
		}
		public override FrameTypes FrameType
		{
			get
			{
				return FrameTypes.Sound;
			}
		}
		public SoundFrame(IReferencedBytes undecodedData) : base(undecodedData)
		{
			if (undecodedData != null)
			{
				this.PortionLength = undecodedData.Length;
			}
		}
		public SoundFrame(IReferencedBytes undecodedData, int rate, int bits, int channels, int bitrate) : base(undecodedData)
		{
			this.samplesRate = rate;
			this.bitsPerSample = bits;
			this.channels = channels;
			this.bitrate = bitrate;
			if (undecodedData != null)
			{
				this.PortionLength = undecodedData.Length;
			}
		}
		/// <summary>
		/// Decoded byte count divided by bytes per second: 16000 bytes at 8000 Hz, mono, 16-bit
		/// give 16000 * 1000 / 16000 = 1000 ms. Returns 0 before anything is decoded.
		/// </summary>
		public double LengthMs()
		{
			if (this.DecodedItem == null)
			{
				return 0.0;
			}
			return (double)((byte[])this.DecodedItem).Length * 1000.0 / ((double)(this.samplesRate * this.channels * this.bitsPerSample) / 8.0);
		}
	}
}
