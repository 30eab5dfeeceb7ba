/*
 * Mutable value type that holds one video frame's bytes, plane data, stride, offset, size and
 * pixel formats; copies of it share the same arrays.
 */
using Gardalor;

public struct RawVideoFrame
{
    public VideoRequiredTypes VideoType;
    public Int32Size Width;
    public byte[] Data;
    public Int32Size Height;
    public McPixelFormats PixelFormat;
    public byte[] PlaneData;
    public int Stride;
    public int Offset;
    public McPixelFormats SourcePixelFormat;
}
