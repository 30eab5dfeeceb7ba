/*
 * Encodes the part of an image given by a rectangle and polygon into bytes.
 */
namespace Gardalor.Analysis
{
public interface IImageEncoder
{
    byte[] Encode(Gardalor.ImageData image, System.Drawing.Rectangle rect, System.Drawing.Point[] polygon);
}
}
