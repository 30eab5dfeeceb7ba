using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Gardalor.Log.LogService
{
    /// <summary>
    /// One record of a binary log (.blog): the time it was written and the bytes of the structure it holds. A binary log
    /// is a sequence of records, each its time (DateTime.ToBinary, 8 bytes), its length (4 bytes) and its bytes; the first
    /// record is the file's header.
    /// </summary>
    public class archFileHeader
    {
        public DateTimeOffset headTime;
        public byte[] structData;
    }

    /// <summary>Reads a binary log's records in turn.</summary>
    public class BinaryLogReader
    {
        private readonly BinaryReader _reader;

        public BinaryLogReader(Stream data)
        {
            _reader = new BinaryReader(data);
        }

        /// <summary>The file's header record.</summary>
        public archFileHeader GetStructHeader()
        {
            var header = new archFileHeader();
            if (!NextStructHeader(ref header))
                throw new InvalidDataException("The binary log has no header");
            return header;
        }

        /// <summary>Reads the next record into header; false at the log's end (a record cut short ends it too).</summary>
        public bool NextStructHeader(ref archFileHeader header)
        {
            var stream = _reader.BaseStream;
            if (stream.Length - stream.Position < 12)
                return false;
            var time = DateTime.FromBinary(_reader.ReadInt64());
            var length = _reader.ReadInt32();
            if (length < 0 || stream.Length - stream.Position < length)
                return false;
            header.headTime = new DateTimeOffset(time);
            header.structData = _reader.ReadBytes(length);
            return true;
        }
    }

    /// <summary>A structure from its bytes as they lie in memory.</summary>
    public class StructSerializer<T> where T : struct
    {
        public T Deserialize(byte[] data)
        {
            if (data.Length < Marshal.SizeOf(typeof(T)))
                throw new InvalidDataException("A record of " + data.Length + " bytes holds no " + typeof(T).Name);
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }

    /// <summary>A channel's transport counters, as its binary log records them; the channel by its number in guids.blog.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CHANNEL_INFO
    {
        public ushort channelId;
        public uint flags;
        public uint noneSlipMessages;
        public uint ackSlipMessages;
        public uint ackWithRecvSlipMessages;
        public uint ackWithSendSlipMessages;
        public uint revDups;
        public uint seqDups;
        public uint missedFrames;
        public uint missedBytes;
        public uint outOfReceiveWindowLimit;
    }

    /// <summary>The archive's usage counters, as its binary log records them.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct archUsageCounters
    {
        public uint talkingCount;
        public uint generalArchCount;
        public uint threadCount;
        public uint tcpConnection;
        public uint connectionCount;
    }
}
