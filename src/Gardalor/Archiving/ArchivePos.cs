using System;

namespace Gardalor.Archiving
{
    /// <summary>
    /// Where an archived frame lies: the archive file's id and the byte offset inside that file. Its byte form
    /// (16 bytes of the file id, then 8 bytes of the offset) is the physical link a FrameLink carries.
    /// </summary>
    public class ArchivePos
    {
        public const int Size = 24;

        public readonly Guid FileId;

        public readonly long FilePos;

        public ArchivePos(Guid fileId, long filePos)
        {
            FileId = fileId;
            FilePos = filePos;
        }

        public ArchivePos(byte[] physicLink)
            : this(physicLink, 0)
        {
        }

        public ArchivePos(byte[] bytes, int offset)
        {
            byte[] id = new byte[16];
            Buffer.BlockCopy(bytes, offset, id, 0, 16);
            FileId = new Guid(id);
            FilePos = BitConverter.ToInt64(bytes, offset + 16);
        }

        public byte[] ToByteArray()
        {
            return GetBytesFromPos(FileId, FilePos);
        }

        public static byte[] GetBytesFromPos(Guid fileId, long filePos)
        {
            byte[] bytes = new byte[Size];
            Buffer.BlockCopy(fileId.ToByteArray(), 0, bytes, 0, 16);
            Buffer.BlockCopy(BitConverter.GetBytes(filePos), 0, bytes, 16, 8);
            return bytes;
        }
    }
}
