/*
 * Wraps referenced bytes or a stream in an Mp4FrameReader and loads its samples before returning
 * it.
 */
using System.IO;

public class BoxFactory
{
    public static Mp4FrameReader ParseBytes(Gardalor.IReferencedBytes bytes)
    {
        ReferencedBytesStream stream = new ReferencedBytesStream();
        stream.SetBytes(bytes);
        return ParseStream(stream);
    }

    public static Mp4FrameReader ParseStream(Stream stream)
    {
        Mp4FrameReader reader = new Mp4FrameReader(stream);
        reader.LoadSamples();
        return reader;
    }
}
