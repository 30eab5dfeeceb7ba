/*
 * Base for sub-blocks that report their serialized size, parse their body and write themselves,
 * and Create picks the subtype from a leading type byte.
 */
using System.IO;
using Gardalor;

public abstract class
RtcpSubBlock
{
    public abstract int
    SerializedLength { get; }

    protected abstract void
    ParseBody(
        PacketReader reader
    );

    public abstract void
    WriteTo(
        Stream stream
    );

    public static RtcpSubBlock
    Create(
        PacketReader bitsStream
    )
    {
        // The type byte is consumed either way, and any value other than 1 returns null, which
        // ends ChunkBlockCollection's sub-block loop.
        if (bitsStream.ReadByte() == 1)
        {
            NameSubBlock nameBlock =
                new NameSubBlock();
            nameBlock.ParseBody(
                bitsStream);
            return nameBlock;
        }
        return null;
    }

}
