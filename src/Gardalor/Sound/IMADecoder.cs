using System;
using Gardalor;
using Gardalor.Frames.Sound;
using QuabeTec.Decoders.Video.Common;

namespace Gardalor.Sound
{
	/// <summary>
	/// Decodes an IMA (DVI) ADPCM stream, one 4-bit code a sample, to 16-bit little-endian PCM. The codes of the
	/// channels alternate; the predictor and step index of each channel carry on from one frame to the next and start
	/// again from zero on Initialize. With GBitOrder.LittleEndian the low 4 bits of a byte come first, else the high ones.
	/// </summary>
	internal class IMADecoder : SoundDecoder
	{
		private static readonly int[] StepSizes =
		{
			7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66, 73, 80, 88, 97,
			107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307, 337, 371, 408, 449, 494, 544, 598, 658, 724, 796,
			876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066, 2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428,
			4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899, 15289, 16818, 18500, 20350,
			22385, 24623, 27086, 29794, 32767
		};
		private static readonly int[] IndexChanges = { -1, -1, -1, -1, 2, 4, 6, 8 };
		private int[] predictors;
		private int[] stepIndexes;

		public IMAFormat Format
		{
			get;
			set;
		}

		public override FrameEncodingFormats EncodingFormat
		{
			get
			{
				return FrameEncodingFormats.IMA;
			}
		}

		public IMADecoder(IMAFormat format)
		{
			this.Format = format;
			this.Initialize();
		}

		public override void Initialize()
		{
			int channels = Math.Max(1, this.Format.channels);
			this.predictors = new int[channels];
			this.stepIndexes = new int[channels];
		}

		public bool Decode(IReferencedBytes encodedData, out object output)
		{
			output = null;
			try
			{
				bool lowFirst = this.Format.bitOrder == GBitOrder.LittleEndian;
				int channels = this.predictors.Length;
				byte[] decoded = new byte[encodedData.Length * 4];
				for (int i = 0; i < encodedData.Length * 2; i++)
				{
					byte b = encodedData[i / 2];
					bool first = i % 2 == 0;
					int code = (first == lowFirst) ? b & 15 : b >> 4;
					short sample = this.DecodeSample(i % channels, code);
					decoded[i * 2] = (byte)(sample & 255);
					decoded[i * 2 + 1] = (byte)(sample >> 8);
				}
				output = decoded;
				return true;
			}
			catch (Exception ex)
			{
				ErrorLogger.LogException(ex, "IMA ADPCM decoding failed");
			}
			return false;
		}

		private short DecodeSample(int channel, int code)
		{
			int step = StepSizes[this.stepIndexes[channel]];
			int difference = step >> 3;
			if ((code & 4) != 0)
				difference += step;
			if ((code & 2) != 0)
				difference += step >> 1;
			if ((code & 1) != 0)
				difference += step >> 2;
			int predictor = this.predictors[channel] + ((code & 8) != 0 ? -difference : difference);
			if (predictor > 32767)
				predictor = 32767;
			else if (predictor < -32768)
				predictor = -32768;
			this.predictors[channel] = predictor;
			this.stepIndexes[channel] = Math.Min(88, Math.Max(0, this.stepIndexes[channel] + IndexChanges[code & 7]));
			return (short)predictor;
		}
	}
}
