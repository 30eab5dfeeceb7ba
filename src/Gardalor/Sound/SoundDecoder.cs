/*
 * Base for audio decoders: it always reports itself supported, and each subclass names its format
 * and prepares itself in Initialize.
 */
using Gardalor;

namespace Gardalor.Sound
{
	public abstract class SoundDecoder : DecoderBase
	{
		public override bool IsSupported
		{
			get
			{
				return true;
			}
		}
		public abstract FrameEncodingFormats EncodingFormat
		{
			get;
		}
		protected SoundDecoder()
		{
		}
		public abstract void Initialize();
	}
}
