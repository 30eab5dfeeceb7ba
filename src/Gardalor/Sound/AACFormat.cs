using System.Runtime.InteropServices;
using Gardalor.Frames.Sound;

namespace Gardalor.Sound
{
	/// <summary>
	/// The parameters an AAC decoder is opened with; the native codec reads and fills them in this field order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class AACFormat
	{
		public AACProfile profile;
		public int bitrate;
		public int bitspersample;
		public int samplerate;
		public int channels;

		public AACFormat()
		{
		}

		public AACFormat(AACProfile profile, int bitrate, int bitspersample, int samplerate, int channels)
		{
			this.profile = profile;
			this.bitrate = bitrate;
			this.bitspersample = bitspersample;
			this.samplerate = samplerate;
			this.channels = channels;
		}

		public static bool IsEqualParameters(AACFormat first, AACFormat second)
		{
			return first.profile == second.profile && first.bitrate == second.bitrate &&
				first.bitspersample == second.bitspersample && first.samplerate == second.samplerate &&
				first.channels == second.channels;
		}
	}
}
