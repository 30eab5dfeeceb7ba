using System;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.IpDevices.OutputSoundCodecs
{
	/// <summary>
	/// The sound a device takes for playback: the PCM the encoder is fed (rate, bits, channels) and the
	/// size of the compressed portions sent to the device (0: each encoded block is sent whole).
	/// </summary>
	[Serializable]
	public abstract class OutputSoundCodec
	{
		protected OutputSoundCodec(int samplesRate, int bitsPerSample, int channels, int desiredCompressedPortionSize)
		{
			SamplesRate = samplesRate;
			BitsPerSample = bitsPerSample;
			Channels = channels;
			DesiredCompressedPortionSize = desiredCompressedPortionSize;
		}

		public int SamplesRate { get; private set; }

		public int BitsPerSample { get; private set; }

		public int Channels { get; private set; }

		public int DesiredCompressedPortionSize { get; private set; }
	}

	/// <summary>Asks the device which codec it takes, per connection (see GetOutputSoundCodec).</summary>
	[Serializable]
	public class DynamicOutputSoundCodec : OutputSoundCodec
	{
		public DynamicOutputSoundCodec() : base(8000, 16, 1, 0)
		{
		}
	}

	/// <summary>G.711 A-law, 8 bits a sample on the wire from 16-bit mono PCM.</summary>
	[Serializable]
	public class G711AOutputSoundCodec : OutputSoundCodec
	{
		public G711AOutputSoundCodec() : this(8000, 0)
		{
		}

		public G711AOutputSoundCodec(int desiredCompressedPortionSize) : this(8000, desiredCompressedPortionSize)
		{
		}

		public G711AOutputSoundCodec(int samplesRate, int desiredCompressedPortionSize) : base(samplesRate, 16, 1, desiredCompressedPortionSize)
		{
		}
	}

	/// <summary>G.711 µ-law, 8 bits a sample on the wire from 16-bit mono PCM.</summary>
	[Serializable]
	public class G711UOutputSoundCodec : OutputSoundCodec
	{
		public G711UOutputSoundCodec() : this(8000, 0)
		{
		}

		public G711UOutputSoundCodec(int desiredCompressedPortionSize) : this(8000, desiredCompressedPortionSize)
		{
		}

		public G711UOutputSoundCodec(int samplesRate, int desiredCompressedPortionSize) : base(samplesRate, 16, 1, desiredCompressedPortionSize)
		{
		}
	}

	/// <summary>G.726 ADPCM at the given bit rate, its code words packed in the given bit order.</summary>
	[Serializable]
	public class G726OutputSoundCodec : OutputSoundCodec
	{
		public G726OutputSoundCodec(int bitrate, GBitOrder bitOrder, int samplesRate = 8000, int desiredCompressedPortionSize = 0)
			: base(samplesRate, 16, 1, desiredCompressedPortionSize)
		{
			Bitrate = bitrate;
			BitOrder = bitOrder;
		}

		public int Bitrate { get; private set; }

		public GBitOrder BitOrder { get; private set; }
	}

	/// <summary>IMA ADPCM, 4 bits a sample, the nibbles of a byte in the given order.</summary>
	[Serializable]
	public class IMAOutputSoundCodec : OutputSoundCodec
	{
		public IMAOutputSoundCodec(int desiredCompressedPortionSize, GBitOrder bitOrder) : this(8000, bitOrder, desiredCompressedPortionSize)
		{
		}

		public IMAOutputSoundCodec(int samplesRate, GBitOrder bitOrder, int desiredCompressedPortionSize) : base(samplesRate, 16, 1, desiredCompressedPortionSize)
		{
			BitOrder = bitOrder;
		}

		public GBitOrder BitOrder { get; private set; }
	}

	/// <summary>Uncompressed PCM.</summary>
	[Serializable]
	public class PCMOutputSoundCodec : OutputSoundCodec
	{
		public PCMOutputSoundCodec(int samplesRate, int bitsPerSample, int channels, int desiredCompressedPortionSize)
			: base(samplesRate, bitsPerSample, channels, desiredCompressedPortionSize)
		{
		}
	}

	/// <summary>AAC at the given bit rate.</summary>
	[Serializable]
	public class AACOutputSoundCodec : OutputSoundCodec
	{
		public AACOutputSoundCodec(int bitrate, int samplesRate, int channels, int desiredCompressedPortionSize)
			: base(samplesRate, 16, channels, desiredCompressedPortionSize)
		{
			Bitrate = bitrate;
		}

		public int Bitrate { get; private set; }
	}

	/// <summary>Asks a device, over the given connection, which output codec it takes.</summary>
	public delegate OutputSoundCodec GetOutputSoundCodec(ConnectionParameters connectionParameters);
}
