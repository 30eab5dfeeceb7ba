/*
 * Names the PCM format and needs no setup; PCMFrame decodes without calling it.
 */
using Gardalor;

namespace Gardalor.Sound
{
	internal class PCMDecoder : SoundDecoder
	{
		public override FrameEncodingFormats EncodingFormat
		{
			get
			{
				return FrameEncodingFormats.PCM;
			}
		}
		public override void Initialize()
		{
		}
	}
}
