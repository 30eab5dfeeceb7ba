using Gardalor.Frames.Sound;

namespace Gardalor.Sound
{
	/// <summary>
	/// The parameters an IMA ADPCM decoder is made for: the channel count and the order of the two 4-bit codes in a byte.
	/// </summary>
	public class IMAFormat
	{
		public int channels;
		public GBitOrder bitOrder;

		public IMAFormat(int channels, GBitOrder bitOrder)
		{
			this.channels = channels;
			this.bitOrder = bitOrder;
		}

		public static bool IsEqualParameters(IMAFormat first, IMAFormat second)
		{
			return first.channels == second.channels && first.bitOrder == second.bitOrder;
		}
	}
}
