/*
 * Extends a file record header with a version, a sequence type, two tick tags, a timestamp, a size
 * and a checksum, and packs them into a byte array at a caller-chosen offset behind a header from
 * SerializationHelper. ReadFrom reads the fields back in exactly the order WriteTo writes them, so
 * the two must change together, and SerializedSize must match both. RecordSnapshot pairs a
 * ChunkKey with such a record and turns it into ChunkData, which keeps only the key bytes and the
 * file size.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using System.Data;
using FirebirdSql.Data.FirebirdClient;

class StoredRecord2 : FileRecordHeader {
    /// <summary>
    /// Nothing but SetVersion and ReadFrom assigns this; no constructor does, so a newly built
    /// record reports version 0.
    /// </summary>
    private int FormatTag;
    private int RecordType;
    private long DateTag;
    private long ParamTag;
    private DateTime CreationDate;
    private int size;
    private int checksum;
    public const long NoExpiry=-1;

    public int Version
    {
        get
        {
            return FormatTag;
        }
    }
    public int Sequence
    {
        get
        {
            return RecordType;
        }
    }
    public long CreatedTicks
    {
        get
        {
            return DateTag;
        }
    }
    public long UpdatedTicks
    {
        get
        {
            return ParamTag;
        }
    }
    public DateTime Timestamp
    {
        get
        {
            return CreationDate;
        }
    }
    public int Size
    {
        get
        {
            return size;
        }
    }
    public int Checksum
    {
        get
        {
            return checksum;
        }
    }
    public void SetVersion(int t)
    {
        FormatTag = t;
    }
    public void SetCreatedTicks(long t)
    {
        DateTag = t;
    }
    public StoredRecord2(long fileSize) : base(fileSize)
    {
    }

    /// <summary>
    /// DateTag is not assigned here and stays 0 until SetCreatedTicks or ReadFrom sets it.
    /// </summary>
    public StoredRecord2(long fileSize, int type, long hdr, DateTime markTs, int tVal, int tsVal) : base(fileSize)
    {
        RecordType = type;
        ParamTag = hdr;
        CreationDate = markTs;
        size = tVal;
        checksum = tsVal;
    }

    public StoredRecord2(long fileSize, int type, long dateTag, long paramTag, DateTime markTs, int tVal, int tsVal) : base(fileSize)
    {
        RecordType = type;
        DateTag = dateTag;
        ParamTag = paramTag;
        CreationDate = markTs;
        size = tVal;
        checksum = tsVal;
    }

    /// <summary>
    /// The caller must supply a buffer with at least offs + SerializedSize bytes. BitConverter uses
    /// the machine's byte order, so data is only portable between machines with the same
    /// endianness.
    /// </summary>
    public void WriteTo(byte[] wr, int offs)
    {
        int offset = offs;
        // The header goes first and records the total serialized length. The ref offset moves past
        // it, so the fields start right after the header.
        SerializationHelper.WriteHeader(wr, ref offset, SerializedSize);

        System.Buffer.BlockCopy(
            BitConverter.GetBytes(FormatTag),
                    0,
                    wr,
                    offset,
                    sizeof(int));
        offset += sizeof(int);

        System.Buffer.BlockCopy(
            BitConverter.GetBytes(RecordType),
                    0,
                    wr,
                    offset,
                    sizeof(int));
        offset += sizeof(int);

        // The inherited fileSize goes between the two ints and the tag longs, and ReadFrom
        // restores it from the same position.
        System.Buffer.BlockCopy(
            BitConverter.GetBytes(fileSize),
                    0,
                    wr,
                    offset,
                    sizeof(long));
        offset += sizeof(long);

        System.Buffer.BlockCopy(
            BitConverter.GetBytes(DateTag),
                    0,
                    wr,
                    offset,
                    sizeof(long));
        offset += sizeof(long);

        System.Buffer.BlockCopy(
            BitConverter.GetBytes(ParamTag),
                    0,
                    wr,
                    offset,
                    sizeof(long));
        offset += sizeof(long);

        // ToBinary keeps the DateTime kind. FromBinary in ReadFrom then rebuilds an equal value,
        // converting local times back to the reader's local zone.
        System.Buffer.BlockCopy(
            BitConverter.GetBytes(CreationDate.ToBinary()),
                    0,
                    wr,
                    offset,
                    sizeof(long));
        offset += sizeof(long);

        System.Buffer.BlockCopy(
            BitConverter.GetBytes(size),
                    0,
                    wr,
                    offset,
                    sizeof(int));
        offset += sizeof(int);

        System.Buffer.BlockCopy(
            BitConverter.GetBytes(checksum),
                    0,
                    wr,
                    offset,
                    sizeof(int));
    }

    public void ReadFrom(byte[] wr, int offs)
    {
        int offset = offs;
        int len = 0;
        // ReadHeader advances offset past the header. The length it returns is not used to check
        // the fields below.
        SerializationHelper.ReadHeader(wr, ref offset, ref len);

        FormatTag = BitConverter.ToInt32(wr, offset);
        offset += sizeof(int);

        RecordType = BitConverter.ToInt32(wr, offset);
        offset += sizeof(int);

        fileSize = BitConverter.ToInt64(wr, offset);
        offset += sizeof(long);

        DateTag = BitConverter.ToInt64(wr, offset);
        offset += sizeof(long);

        ParamTag = BitConverter.ToInt64(wr, offset);
        offset += sizeof(long);

        CreationDate = DateTime.FromBinary(BitConverter.ToInt64(wr, offset));
        offset += sizeof(long);

        size = BitConverter.ToInt32(wr, offset);
        offset += sizeof(int);

        checksum = BitConverter.ToInt32(wr, offset);
    }

    /// <summary>
    /// The header size plus 48 bytes of fields: four ints of 4 bytes and four longs of 8 bytes, in
    /// the same order WriteTo writes them.
    /// </summary>
    public static int SerializedSize
    {
        get
        {
            return SerializationHelper.GetHeaderSize() + sizeof(int) + sizeof(int) +
                sizeof(long) + sizeof(long) + sizeof(long) + sizeof(long) +
                sizeof(int) + sizeof(int);
        }
    }

    /// <summary>
    /// A non-StoredRecord2 argument, including null, gives false. Otherwise the result needs
    /// Equals(obj) and every field added here to match. DateTime.Equals compares ticks only, so two
    /// timestamps that differ only in kind still count as equal.
    /// </summary>
    public bool IsSameRecord(object obj)
    {
        if (!(obj is StoredRecord2))
        {
            return false;
        }

        StoredRecord2 other = (StoredRecord2)obj;

        return (this.Equals(obj) &&
            FormatTag == other.FormatTag &&
            RecordType == other.RecordType &&
            DateTag == other.DateTag &&
            ParamTag == other.ParamTag &&
            CreationDate.Equals(other.CreationDate) &&
            size == other.size &&
            checksum == other.checksum);
    }
}

class RecordSnapshot
{
    public ChunkKey Key;
    public StoredRecord2 Record;

    /// <summary>
    /// A null snapshot maps to null. Otherwise only the key bytes and the file size carry over, and
    /// every other record field is dropped.
    /// </summary>
    public static ChunkData ToData(RecordSnapshot val)
    {
        if (val == null)
        {
            return null;
        }

        return new ChunkData
        {
            Key = val.Key.KeyData,
            Record = new FileRecordHeader(val.Record.fileSize)
        };
    }

    /// <summary>
    /// val must not be null. The result has the same length, and null entries stay null at the same
    /// index.
    /// </summary>
    public static ChunkData[] ToDataArray(RecordSnapshot[] val)
    {
        ChunkData[] a = new ChunkData[val.Length];
        for (int i = 0; i < a.Length; i++)
        {
            a[i] = ToData(val[i]);
        }
        return a;
    }
}
