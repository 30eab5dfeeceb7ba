/*
 * Derives from StreamFrameReader through an alias and overrides ReadFrame to always return null,
 * so it never yields a frame.
 */
using System.IO;
using FrameReader = StreamFrameReader;

public class PassThroughFrameReader : 
    FrameReader
{
    public PassThroughFrameReader(Stream stream) :
            base(stream)
    {
    }

    public override byte[] ReadFrame()
    {
        return null;
    }
}
