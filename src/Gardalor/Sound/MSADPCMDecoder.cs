/*
 * Decodes MSADPCM audio into 16-bit little-endian sample bytes. Decode splits the input into
 * fixed-size blocks chosen by sample rate. DecodeBlock reads each block's per-channel header and
 * expands its 4-bit codes, and DecodeSample turns one code into a sample while updating that
 * channel's state. Fresh states are made for every block, so blocks decode independently of each
 * other.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using QuabeTec.Decoders.Video.Common;

namespace Gardalor.Sound
{
	internal class MSADPCMDecoder : SoundDecoder
	{
		/// <summary>
		/// Per-channel state: the block header fills all four fields, then DecodeSample updates
		/// Delta and shifts Sample1 into Sample2 after each code.
		/// </summary>
		private class MSADPCMState
		{
			public byte Predictor;
			public ushort Delta;
			public short Sample1;
			public short Sample2;
		}
		private const int WBitsPerSample = 4;
		/// <summary>
		/// Seven coefficient pairs indexed by a block header's predictor byte; DecodeSample weights
		/// Sample1 by the first value and Sample2 by the second, then divides by 256.
		/// </summary>
		private static readonly short[][] Coefficients;
		/// <summary>
		/// Only these four sample rates can be decoded; any other rate makes Decode log and return
		/// false.
		/// </summary>
		private static readonly Dictionary<int, int> BlockSizes;
		public MSADPCMFormat Format
		{
			get;
			set;
		}
		public override FrameEncodingFormats EncodingFormat
		{
			get
			{
				return FrameEncodingFormats.MSADPCM;
			}
		}
		static MSADPCMDecoder()
		{
			MSADPCMDecoder.Coefficients = new short[][]
			{
				new short[]
				{
					256,
					0
				},
				new short[]
				{
					512,
					-256
				},
				new short[2],
				new short[]
				{
					192,
					64
				},
				new short[]
				{
					240,
					0
				},
				new short[]
				{
					460,
					-208
				},
				new short[]
				{
					392,
					-232
				}
			};
			MSADPCMDecoder.BlockSizes = new Dictionary<int, int>
			{
				{
					8000,
					256
				},
				{
					11025,
					256
				},
				{
					22050,
					512
				},
				{
					44100,
					1024
				}
			};
		}
		public MSADPCMDecoder(MSADPCMFormat format)
		{
			this.Format = format;
		}
		public override void Initialize()
		{
		}
		/// <summary>
		/// Bytes past the last whole block are ignored: at 8000 Hz a block is 256 bytes, so 1100
		/// input bytes give 4 blocks and 76 bytes are skipped. Any exception is logged and yields
		/// false with output left null.
		/// </summary>
		public bool Decode(int samplesRate, int channelCount, IReferencedBytes encodedData, out object output)
		{
			output = null;
			try
			{
				if (!MSADPCMDecoder.BlockSizes.ContainsKey(samplesRate))
				{
					ErrorLogger.LogError("{9AD15E95-C64A-407D-A19E-7DF15894E83C}");
					return false;
				}
				int blockSize = MSADPCMDecoder.BlockSizes[samplesRate];
				int blockCount = encodedData.Length / blockSize;
				byte[] decoded = new byte[0];
				for (int i = 0; i < blockCount; i++)
				{
					int encodedOffset = i * blockSize;
					byte[] block = this.DecodeBlock(encodedOffset, blockSize, channelCount, encodedData);
					int previousLength = decoded.Length;
					// Output grows by one resize and copy per block, and blocks are appended in
					// input order.
					Array.Resize<byte>(ref decoded, previousLength + block.Length);
					Buffer.BlockCopy(block, 0, decoded, previousLength, block.Length);
				}
				output = decoded;
				return true;
			}
			catch (Exception ex)
			{
				ErrorLogger.LogException(ex, "{360DE98E-AC35-4DAC-B91A-241ECDA882F0}");
			}
			return false;
		}
		private byte[] DecodeBlock(int encodedOffset, int blockSize, int channelCount, IReferencedBytes encoded)
		{
			// Each channel has a 7-byte header that supplies the first two samples, and the rest
			// of the block is 4-bit codes. For a 256-byte mono block: (256 - 7) * 8 / 4 + 2 = 500
			// samples.
			int samplesPerBlock = (blockSize - 7 * channelCount) * 8 / (WBitsPerSample * channelCount) + 2;
			short[][] coefficients = new short[2][];
			MSADPCMDecoder.MSADPCMState[] states = new MSADPCMDecoder.MSADPCMState[2];
			// Stereo output is not interleaved: left samples fill the first samplesPerBlock * 2
			// bytes, and right samples follow from this index.
			int rightIndex = samplesPerBlock * 2;
			int position = encodedOffset;
			int leftIndex = 0;
			byte[] result = new byte[samplesPerBlock * 2 * channelCount];
			states[0] = new MSADPCMDecoder.MSADPCMState();
			if (channelCount == 2)
			{
				states[1] = new MSADPCMDecoder.MSADPCMState();
			}
			else
			{
				// In mono both nibbles of a code byte drive the same state, so the single channel
				// advances twice per byte.
				states[1] = states[0];
			}
			// Header fields are grouped by kind, each in channel order: all predictors, then all
			// 16-bit little-endian deltas, then the Sample1 values, then the Sample2 values.
			for (int j = 0; j < channelCount; j++)
			{
				states[j].Predictor = encoded[position];
				if (states[j].Predictor >= 7)
				{
					ErrorLogger.LogError("{A46A91F1-77DA-46E1-A2A2-19451247D659}");
				}
				position++;
			}
			for (int j = 0; j < channelCount; j++)
			{
				states[j].Delta = (ushort)((int)encoded[position + 1] << 8 | (int)encoded[position]);
				position += 2;
			}
			for (int j = 0; j < channelCount; j++)
			{
				states[j].Sample1 = (short)((int)encoded[position + 1] << 8 | (int)encoded[position]);
				position += 2;
			}
			for (int j = 0; j < channelCount; j++)
			{
				states[j].Sample2 = (short)((int)encoded[position + 1] << 8 | (int)encoded[position]);
				position += 2;
			}
			coefficients[0] = MSADPCMDecoder.Coefficients[(int)states[0].Predictor];
			coefficients[1] = MSADPCMDecoder.Coefficients[(int)states[1].Predictor];
			// Sample2 is the older header sample, so it is written first; header samples are
			// halved like decoded ones.
			short sample = (short)(states[0].Sample2 >> 1);
			result[leftIndex++] = (byte)(sample & 255);
			result[leftIndex++] = (byte)(sample >> 8);
			sample = (short)(states[0].Sample1 >> 1);
			result[leftIndex++] = (byte)(sample & 255);
			result[leftIndex++] = (byte)(sample >> 8);
			if (2 == channelCount)
			{
				sample = (short)(states[1].Sample2 >> 1);
				result[rightIndex++] = (byte)(sample & 255);
				result[rightIndex++] = (byte)(sample >> 8);
				sample = (short)(states[1].Sample1 >> 1);
				result[rightIndex++] = (byte)(sample & 255);
				result[rightIndex++] = (byte)(sample >> 8);
			}
			// Each pass consumes one byte, high nibble first, and j drops by the two codes that
			// byte holds: the 500-sample mono block runs 249 passes over its remaining 249 bytes.
			for (int j = (samplesPerBlock - 2) * channelCount; j > 0; j -= 2)
			{
				byte code = (byte)(encoded[position] >> 4);
				short decodedSample = this.DecodeSample(states[0], code, coefficients[0]);
				result[leftIndex++] = (byte)(decodedSample & 255);
				result[leftIndex++] = (byte)(decodedSample >> 8);
				code = (byte)(encoded[position] & 15);
				decodedSample = this.DecodeSample(states[1], code, coefficients[1]);
				if (channelCount == 2)
				{
					result[rightIndex++] = (byte)(decodedSample & 255);
					result[rightIndex++] = (byte)(decodedSample >> 8);
				}
				else
				{
					result[leftIndex++] = (byte)(decodedSample & 255);
					result[leftIndex++] = (byte)(decodedSample >> 8);
				}
				position++;
			}
			return result;
		}
		/// <summary>
		/// The prediction is (Sample1 * c0 + Sample2 * c1) / 256, plus Delta times the code read as
		/// a signed 4-bit value, clamped to the 16-bit range; code 9 has bit 8 set and counts as 9
		/// - 16 = -7. Delta is then scaled by the code's adaptation entry over 256 and floored at
		/// 16, so Delta 100 with code 9 gives 100 * 614 / 256 = 239. The state keeps the full
		/// sample, but the value returned is shifted right by one.
		/// </summary>
		private short DecodeSample(MSADPCMDecoder.MSADPCMState state, byte code, short[] coefficient)
		{
			int[] adaptationTable = new int[]
			{
				230,
				230,
				230,
				230,
				307,
				409,
				512,
				614,
				768,
				614,
				512,
				409,
				307,
				230,
				230,
				230
			};
			int predicted = (int)state.Sample1 * (int)coefficient[0] + (int)state.Sample2 * (int)coefficient[1];
			predicted /= 256;
			if ((code & 8) != 0)
			{
				predicted += (int)state.Delta * ((int)code - 16);
			}
			else
			{
				predicted += (int)state.Delta * (int)code;
			}
			if (predicted < -32768)
			{
				predicted = -32768;
			}
			else
			{
				if (predicted > 32767)
				{
					predicted = 32767;
				}
			}
			int delta = (int)state.Delta * adaptationTable[(int)code] / 256;
			if (delta < 16)
			{
				delta = 16;
			}
			state.Delta = (ushort)delta;
			state.Sample2 = state.Sample1;
			state.Sample1 = (short)predicted;
			return (short)(predicted >> 1);
		}
	}
}
