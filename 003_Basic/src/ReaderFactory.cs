/*
 * Builds Mp4SampleReader instances and runs Initialize before returning them, over any Stream or
 * over referenced bytes wrapped in a ReferencedBytesStream.
 */
using System.IO;

/// <summary>
/// Creates MP4 sample readers over streams or referenced bytes.
/// </summary>
public class ReaderFactory
{
    public static Mp4SampleReader Create(Gardalor.IReferencedBytes bytes)
    {
        ReferencedBytesStream stream = new ReferencedBytesStream();
        stream.Attach(bytes);
        // If construction or Initialize throws, the wrapper stream is disposed before rethrowing;
        // on success it stays open for the reader.
        try
        {
            return Create((Stream)stream);
        }
        catch
        {
            stream.Dispose();
            throw;
        }
    }

    public static Mp4SampleReader Create(Stream stream)
    {
        Mp4SampleReader reader = new Mp4SampleReader(stream);
        reader.Initialize();
        return reader;
    }
}
