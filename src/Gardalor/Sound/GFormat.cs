using Gardalor.Frames.Sound;

namespace Gardalor.Sound
{
	/// <summary>
	/// The parameters a G-standard (G.711, G.722.1, G.726, G.729A, GSM-AMR) decoder is opened with. A decoder is
	/// made anew when a frame's parameters differ from those it was opened with.
	/// </summary>
	public class GFormat
	{
		public int samplerate;
		public int bitrate;
		public GBitOrder bitOrder;

		public GFormat(int samplerate, int bitrate)
		{
			this.samplerate = samplerate;
			this.bitrate = bitrate;
		}

		public GFormat(int samplerate, int bitrate, GBitOrder bitOrder) : this(samplerate, bitrate)
		{
			this.bitOrder = bitOrder;
		}

		public static bool IsEqualParameters(GFormat first, GFormat second)
		{
			return first.samplerate == second.samplerate && first.bitrate == second.bitrate && first.bitOrder == second.bitOrder;
		}
	}
}
