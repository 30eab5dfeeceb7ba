/*
 * Frame reader whose ReadFrame always returns null without reading the stream.
 */
using System.IO;
 
public class NullFrameReader2 : FrameReaderBase2
{
    public NullFrameReader2( Stream source )
            : base( source )
    {
    }
 
    public override byte[] ReadFrame()
    {
        return null;
    }
}
