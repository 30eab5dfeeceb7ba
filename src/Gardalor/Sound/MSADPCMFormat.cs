namespace Gardalor.Sound
{
	/// <summary>
	/// The parameters an MS ADPCM decoder is made for.
	/// </summary>
	public class MSADPCMFormat
	{
		public int samplerate;
		public int channels;

		public MSADPCMFormat(int samplerate, int channels)
		{
			this.samplerate = samplerate;
			this.channels = channels;
		}

		public static bool IsEqualParameters(MSADPCMFormat first, MSADPCMFormat second)
		{
			return first.samplerate == second.samplerate && first.channels == second.channels;
		}
	}
}
