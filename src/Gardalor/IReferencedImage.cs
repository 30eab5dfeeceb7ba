using System.Drawing;

namespace Gardalor
{
	/// <summary>
	/// A decoded picture in memory as the video transformers and the decoding service take it: its size, the bytes of
	/// a row (Stride) and its pixels.
	/// </summary>
	public interface IReferencedImage
	{
		Size Size { get; }

		int Stride { get; }

		/// <summary>Bits a pixel (24, 32).</summary>
		int BitPerPixel { get; }

		IUnsafeBytes TryGetUnsafeBytes();
	}
}
