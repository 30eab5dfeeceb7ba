/*
 * Holds the two codecs CreateVideoCodec picks between for JPEG and MJPEG: JpegVideoCodec, which
 * has a width and height, and PlainVideoCodec, which has no settings.
 */
using System.Xml.Serialization;

using Gardalor.Config;

public class JpegVideoCodec : VideoCodec2
{
    public int Width;
    public int Height;

    public JpegVideoCodec()
    {
    }

    public JpegVideoCodec(int width, int height)
    {
        Width = width;
        Height = height;
    }
}

public class PlainVideoCodec : VideoCodec2
{
}
