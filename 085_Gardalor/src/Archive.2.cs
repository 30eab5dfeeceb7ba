/*
 * Defines small value records that report their serialized byte size and compare field by field,
 * plus an archive record that can be copied into and out of unmanaged memory. Each SerializedSize
 * adds SerializationHelper.GetHeaderSize() to fixed field widths, and each ValueEquals checks the
 * type first, then the fields, returning false at the first mismatch. ArchiveRecord routes all
 * native allocation, reading, writing and freeing through one shared lock. A pointer from
 * AllocateNative is released with FreeNative.
 */
using System;
using System.Runtime.InteropServices;

#region internal structure

internal struct GuidArrayRecord
{
    public readonly Guid[] Guids;
    public readonly FolderKey Child;

    public GuidArrayRecord(Guid[] guids, FolderKey child)
    {
        Guids = guids;
        Child = child;
    }

    public int SerializedSize
    {
        // With three Guids this is the header size plus Child.ByteSize plus 4 plus 48.
        get { return SerializationHelper.GetHeaderSize() + Child.ByteSize + 4 + 16*Guids.Length; }
    }

    public bool ValueEquals(object obj)
    {
        if (!(obj is GuidArrayRecord))
        {
            return false;
        }
        GuidArrayRecord other = (GuidArrayRecord) obj;
        if (!Child.Equals((object) other.Child))
        {
            return false;
        }
        // Arrays of different length are unequal, and order matters because elements are compared
        // index by index.
        if (Guids.Length != other.Guids.Length)
        {
            return false;
        }
        for (int i = 0; i < Guids.Length; i++)
        {
            if (!Guids[i].Equals(other.Guids[i]))
            {
                return false;
            }
        }
        return true;
    }
}

internal struct ServerIdName
{
    public readonly Guid First;
    public readonly Guid Second;

    public ServerIdName(Guid first, Guid second)
    {
        First = first;
        Second = second;
    }

    public int SerializedSize
    {
        // The 32 bytes are two 16-byte Guids.
        get { return SerializationHelper.GetHeaderSize() + 32; }
    }

    public bool ValueEquals(object other)
    {
        if (!(other is ServerIdName))
        {
            return false;
        }
        ServerIdName b = (ServerIdName) other;
        if (First.Equals(b.First))
        {
            return Second.Equals(b.Second);
        }
        return false;
    }
}

public struct PointD
{
    public readonly double X;
    public readonly double Y;

    public PointD(double x, double y)
    {
        X = x;
        Y = y;
    }

    public int SerializedSize
    {
        // The 16 bytes are two 8-byte doubles.
        get { return SerializationHelper.GetHeaderSize() + 16; }
    }

    public bool ValueEquals(object other)
    {
        if (!(other is PointD))
        {
            return false;
        }
        PointD b = (PointD) other;
        // double.Equals treats NaN as equal to NaN, unlike the == operator.
        if (X.Equals(b.X))
        {
            return Y.Equals(b.Y);
        }
        return false;
    }

    public static bool IsNonPositive(double value)
    {
        // Zero counts as non-positive, so IsNonPositive(0) returns true.
        return value <= 0;
    }

    public static PointD NoneCoords = new PointD(0, 0);
    public static PointD Epsilon = new PointD(0.001, 0.001);
}

internal partial struct ArchiveRecord : IEquatable<ArchiveRecord>
{
    private readonly ArchiveStreamKey _header;
    private readonly Gardalor.NewArchive.FileStatuses _status;
    private readonly FileIdentity _version;

    public ArchiveStreamKey GetHeader()
    {
        return _header;
    }

    public Gardalor.NewArchive.FileStatuses Status
    {
        get { return _status; }
    }

    public FileIdentity GetVersion()
    {
        return _version;
    }

    private ArchiveRecord(ArchiveStreamKey header, Gardalor.NewArchive.FileStatuses status,
        FileIdentity version)
    {
        _status = status;
        _header = header;
        _version = version;
    }

    public static IntPtr AllocateNative(ArchiveStreamKey header, Gardalor.NewArchive.FileStatuses status,
        FileIdentity version)
    {
        lock (_syncRoot)
        {
            ArchiveRecord record = new ArchiveRecord(header, status, version);
            IntPtr ptr = Marshal.AllocHGlobal(_recordSize);
            // Passing false skips releasing old contents, since the freshly allocated block holds
            // no earlier structure.
            Marshal.StructureToPtr(record, ptr, false);
            return ptr;
        }
    }

    public static ArchiveRecord FromNative(IntPtr ptr)
    {
        lock (_syncRoot)
        {
            // The pointer must refer to a block written by AllocateNative or WriteNative. The
            // result is a managed copy of that block.
            return (ArchiveRecord) Marshal.PtrToStructure(ptr,
                _recordType);
        }
    }

    public static void FreeNative(IntPtr ptr)
    {
        lock (_syncRoot)
        {
            Marshal.FreeHGlobal(ptr);
        }
    }

    public static void WriteNative(IntPtr ptr, ArchiveStreamKey header,
        Gardalor.NewArchive.FileStatuses status, FileIdentity version)
    {
        lock (_syncRoot)
        {
            // Passing true first releases what the structure already stored at ptr holds, so ptr
            // must already contain a valid record.
            Marshal.StructureToPtr(new ArchiveRecord(header, status, version), ptr, true);
        }
    }

    public int SerializedSize
    {
        get { return SerializationHelper.GetHeaderSize() + ArchiveStreamKey.SizeInBytes + 4 + _version.Size; }
    }

    public bool ValueEquals(object obj)
    {
        if (!(obj is ArchiveRecord))
        {
            return false;
        }
        ArchiveRecord b = (ArchiveRecord) obj;
        // ValueEquals compares all three fields, while Equals compares only the header. Two
        // records with the same header but different statuses are therefore Equals but not
        // ValueEquals.
        if (!_header.ValueEquals((object) b._header) ||
            Status != b.Status ||
            !_version.MatchesOther((object) b._version))
        {
            return false;
        }
        return true;
    }

    public bool Equals(ArchiveRecord other)
    {
        // Equality uses only the header, which keeps it consistent with GetHashCode.
        return _header.Equals(other._header);
    }

    public override bool Equals(object obj)
    {
        if (!(obj is ArchiveRecord))
        {
            return false;
        }
        return Equals((ArchiveRecord) obj);
    }

    public override int GetHashCode()
    {
        return _header.GetHashCode();
    }

    private static readonly Type _recordType =
        typeof (ArchiveRecord);

    /// <summary>
    /// Static fields are initialized in textual order, so _recordType must stay above this line.
    /// Otherwise SizeOf would receive null. The marshaled size is computed once and reused for
    /// every allocation.
    /// </summary>
    private static readonly int _recordSize =
        Marshal.SizeOf(_recordType);

    private static readonly object _syncRoot = new object();
}

#endregion
