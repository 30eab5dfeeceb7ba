/*
 * Holds a list of chunks, each an SSRC followed by sub-blocks, and reads or writes them as an RTCP
 * packet. ReadBody fills the Chunks slots that setting Count created. WriteTo emits the common
 * header with a word length taken from HeaderSize, which adds each chunk's SerializedLength.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;

public class
ChunkBlockCollection
    : RtcpPacket
{
    public ChunkItem[] Chunks;

    public ChunkBlockCollection()
    {
        length = 202;
    }

    public override int
    Count
    {
        get
        {
            return Chunks == null ?
                0 : Chunks.Length;
        }
        set
        {
            Chunks =
                new ChunkItem[value];
        }
    }

    public override int
    HeaderSize
    {
        get
        {
            return base.HeaderSize +
                (Chunks != null ?
                    Chunks.Sum(
                        x => x.SerializedLength) : 0);
        }
    }

    protected override void
    ReadBody(
        PacketReader reader
    )
    {
        List<RtcpSubBlock> items =
            new List<RtcpSubBlock>();
        for (int i = 0; i < Chunks.Length; i++)
        {
            ChunkItem chunk =
                new ChunkItem {
                    SourceSsrc
                        = reader.ReadUInt32()
                };
            RtcpSubBlock item;
            // Sub-blocks are read until the stream ends or Create returns null, and the type byte
            // that ended the loop has already been consumed.
            while (
                reader.BaseStream.Position <
                    reader.BaseStream.Length &&
                (item =
                    RtcpSubBlock.
                    Create(reader)) != null)
            {
                items.Add(item);
            }
            chunk.Blocks = items.ToArray();
            items.Clear();
            Chunks[i] = chunk;
            // Round the position up to a 4-byte boundary before the next chunk: 13 becomes 16,
            // while 16 stays 16.
            reader.BaseStream.Position
                = (reader.BaseStream.Position + 3L)
                / 4L * 4L;
        }
    }

    public void
    WriteTo(
        Stream stream
    )
    {
        PacketWriter writer =
            new PacketWriter(
                RtcpPacketType.BigEndian,
                stream
            );
        // Version fills the top two bits, the padding flag bit 5 and Count's low five bits the
        // rest, so version 2, no padding and one chunk give 0x81.
        writer.Write(
            (byte)(
                (
                    (byte)Version << 6 |
                    (byte)PaddingFlag << 5 |
                    (byte)Count & 31
                )
            )
        );
        writer.Write(
            (byte)Length);
        // The length field counts 32-bit words minus one, so a 24-byte packet writes 5.
        writer.Write(
            (ushort)(HeaderSize / 4 - 1));
        if (Chunks != null)
        {
            foreach (ChunkItem chunk in Chunks)
            {
                chunk.WriteTo(stream);
            }
        }
    }
}
