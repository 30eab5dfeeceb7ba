/*
 * Serializes one chunk as its big-endian SSRC followed by each sub-block's own bytes, and
 * SerializedLength is those 4 bytes plus every sub-block's SerializedLength.
 */
using System.IO;
using System.Linq;
using Gardalor;

public class
ChunkItem
{
    public uint SourceSsrc;
    public RtcpSubBlock[] Blocks;

    public int
    SerializedLength
    {
        get
        {
            return 4 + Blocks.Sum(
                x => x.SerializedLength);
        }
    }

    public void
    WriteTo(
        Stream stream
    )
    {
        // The SSRC is converted to big-endian byte order before it is written.
        byte[] bytes =
            RtcpPacketType.
            BigEndian.GetBytes(
                SourceSsrc
            );
        stream.Write(bytes, 0, bytes.Length);
        if (Blocks != null)
        {
            foreach (RtcpSubBlock block in Blocks)
            {
                block.WriteTo(stream);
            }
        }
    }
}
