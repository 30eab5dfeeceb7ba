using System;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Archiving
{
    /// <summary>
    /// The fixed-size head in front of each frame written to an archive file: whose frame it is, its time, the
    /// positions of the channel's previous and next frames (none: all zero), its type and encoding, its id, how many
    /// frames before it it needs, and the length of the frame data that follows.
    /// Layout (little-endian): SourceId 16, Time 8 (DateTime.ToBinary), Prev 24, Next 24, FrameType 4,
    /// EncodingFormat 4, FrameId 24 (SeqId 16, NumInSeq 8), DependenciesCount 4, DataLength 4.
    /// </summary>
    public class ArchiveFrameHeader
    {
        public const int Size = 112;

        public Guid SourceId;

        public DateTime Time;

        public ArchivePos Prev;

        public ArchivePos Next;

        public FrameTypes FrameType;

        public FrameEncodingFormats EncodingFormat;

        public FrameId FrameId;

        public int DependenciesCount;

        public int DataLength;

        public byte[] GetBytes()
        {
            byte[] bytes = new byte[Size];
            int offset = 0;
            Put(bytes, ref offset, SourceId.ToByteArray());
            Put(bytes, ref offset, BitConverter.GetBytes(Time.ToBinary()));
            Put(bytes, ref offset, Prev == null ? new byte[ArchivePos.Size] : Prev.ToByteArray());
            Put(bytes, ref offset, Next == null ? new byte[ArchivePos.Size] : Next.ToByteArray());
            Put(bytes, ref offset, BitConverter.GetBytes((int)FrameType));
            Put(bytes, ref offset, BitConverter.GetBytes((int)EncodingFormat));
            Put(bytes, ref offset, FrameId.SeqId.ToByteArray());
            Put(bytes, ref offset, BitConverter.GetBytes(FrameId.NumInSeq));
            Put(bytes, ref offset, BitConverter.GetBytes(DependenciesCount));
            Put(bytes, ref offset, BitConverter.GetBytes(DataLength));
            return bytes;
        }

        /// <summary>
        /// Reads the head from buffer at offset; false when its type or encoding is unknown or its lengths are
        /// negative (a damaged head).
        /// </summary>
        public bool TryParse(byte[] buffer, int offset)
        {
            if (buffer == null || buffer.Length - offset < Size)
                return false;

            Guid sourceId = ReadGuid(buffer, offset);
            DateTime time = DateTime.FromBinary(BitConverter.ToInt64(buffer, offset + 16));
            ArchivePos prev = ReadPos(buffer, offset + 24);
            ArchivePos next = ReadPos(buffer, offset + 48);
            int frameType = BitConverter.ToInt32(buffer, offset + 72);
            int encodingFormat = BitConverter.ToInt32(buffer, offset + 76);
            FrameId frameId = new FrameId { SeqId = ReadGuid(buffer, offset + 80), NumInSeq = BitConverter.ToInt64(buffer, offset + 96) };
            int dependenciesCount = BitConverter.ToInt32(buffer, offset + 104);
            int dataLength = BitConverter.ToInt32(buffer, offset + 108);

            if (!Enum.IsDefined(typeof(FrameTypes), frameType) || !Enum.IsDefined(typeof(FrameEncodingFormats), encodingFormat)
                || dependenciesCount < 0 || dataLength < 0)
                return false;

            SourceId = sourceId;
            Time = time;
            Prev = prev;
            Next = next;
            FrameType = (FrameTypes)frameType;
            EncodingFormat = (FrameEncodingFormats)encodingFormat;
            FrameId = frameId;
            DependenciesCount = dependenciesCount;
            DataLength = dataLength;
            return true;
        }

        static void Put(byte[] bytes, ref int offset, byte[] part)
        {
            Buffer.BlockCopy(part, 0, bytes, offset, part.Length);
            offset += part.Length;
        }

        static Guid ReadGuid(byte[] buffer, int offset)
        {
            byte[] id = new byte[16];
            Buffer.BlockCopy(buffer, offset, id, 0, 16);
            return new Guid(id);
        }

        static ArchivePos ReadPos(byte[] buffer, int offset)
        {
            ArchivePos pos = new ArchivePos(buffer, offset);
            return pos.FileId == Guid.Empty ? null : pos;
        }
    }
}
