/*
 * Video settings for the packager: codec extradata bytes, frame rate as numerator and denominator,
 * and frame size. HlsWriter fills them from the first I-frame.
 */
using System.Runtime.CompilerServices;

namespace SymeZo.Hls
{
    class HlsVideoStreamPackingOptions
	{
		public readonly byte[] CodecRawExtradata;
		public readonly int FpsDen;
		public readonly int FpsNum;
		public readonly int Height;
		public readonly int Width;

		public HlsVideoStreamPackingOptions(byte[] codecRawExtradata, int fpsDen, int fpsNum, int width, int height)
		{
			this.CodecRawExtradata = codecRawExtradata;
			this.FpsDen = fpsDen;
			this.FpsNum = fpsNum;
			this.Width = width;
			this.Height = height;
		}
	}
}
