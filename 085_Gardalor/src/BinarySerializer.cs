/*
 * Converts archive values to and from a flat byte array: each Write copies a value into the buffer
 * at an offset, and each Read rebuilds it from there. Both return a byte count that the caller
 * adds to its running position, so calls chain field by field in a fixed order that the matching
 * Read must mirror exactly. Primitives are fixed-width copies in the platform's byte order. Most
 * composite records start with a header that SerializationHelper writes or reads while advancing
 * the position by ref, and their Read methods return that header's size value, while headerless
 * ones return the bytes consumed. Counts taken from the buffer are checked before arrays are
 * allocated, and record loading turns stream data into native handles through ArchiveRecord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Archive;
using Gardalor.NewArchive;

static partial class BinarySerializer
{
    public static Int32 Write(Boolean value, Byte[] buffer, Int32 offset)
    {
        // BitConverter.GetBytes on a Boolean yields a single byte, so exactly one byte is copied
        // and the method reports 1.
        Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, offset, 1);
        return 1;
    }

    public static Int32 Read(Byte[] buffer, Int32 offset, out Boolean value)
    {
        // BitConverter.ToBoolean treats any nonzero byte as true, so only a zero byte reads back
        // as false.
        value = BitConverter.ToBoolean(buffer, offset);
        return 1;
    }

    public static Int32 Write(Int64 value, Byte[] buffer, Int32 offset)
    {
        // The returned 8 is a literal, not derived from the copy, so it must stay equal to
        // sizeof(Int64) for chained positions to line up with Read.
        Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, offset, sizeof(Int64));
        return 8;
    }

    public static Int32 Read(Byte[] buffer, Int32 offset, out Int64 value)
    {
        // Reads the 8 bytes at offset in the same platform byte order that Write used, so data
        // only round-trips between machines with matching endianness.
        value = BitConverter.ToInt64(buffer, offset);
        return 8;
    }

    public static Int32 Write(Int32 value, Byte[] buffer, Int32 offset)
    {
        // Four bytes are written and 4 is returned; the String, record-count and enum-as-Int32
        // writers throughout the class depend on this fixed width.
        Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, offset, sizeof(Int32));
        return 4;
    }

    public static Int32 Read(Byte[] buffer, Int32 offset, out Int32 value)
    {
        value = BitConverter.ToInt32(buffer, offset);
        return 4;
    }

    public static Int32 Write(Guid value, Byte[] buffer, Int32 offset)
    {
        // ToByteArray always yields 16 bytes, and the Guid(Byte[]) constructor in Read takes the
        // same layout back, so a Guid round-trips unchanged.
        Buffer.BlockCopy(value.ToByteArray(), 0, buffer, offset, 16);
        return 16;
    }

    public static Int32 Read(Byte[] buffer, Int32 offset, out Guid value)
    {
        // A separate 16-byte array is needed because the Guid constructor takes a whole array
        // rather than an offset into one.
        Byte[] bytes = new Byte[16];
        Buffer.BlockCopy(buffer, offset, bytes, 0, 16);
        value = new Guid(bytes);
        return 16;
    }

    public static Int32 Write(Double value, Byte[] buffer, Int32 offset)
    {
        // Doubles are stored as their raw 8-byte IEEE 754 pattern, so NaN and infinities survive
        // the round trip.
        Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, offset, sizeof(Double));
        return 8;
    }

    public static Int32 Read(Byte[] buffer, Int32 offset, out Double value)
    {
        value = BitConverter.ToDouble(buffer, offset);
        return 8;
    }

    public static Int32 Write(Byte[] value, Byte[] buffer, Int32 offset)
    {
        // The whole array is written with no length prefix, so the reader must learn the count
        // some other way, as the String writer does by writing the length first.
        Buffer.BlockCopy(value, 0, buffer, offset, value.Length);
        return value.Length;
    }

    public static Int32 Read(Byte[] buffer, Int32 offset, Int32 count, out Byte[] value)
    {
        // Checks that count is non-negative and fits in the bytes left after offset before
        // allocating, so a corrupt length throws ArchiveInternalException instead of allocating a
        // huge array or reading past the end.
        ValidateElementCount(count, buffer, offset, 1);
        value = new Byte[count];
        Buffer.BlockCopy(buffer, offset, value, 0, count);
        return count;
    }

    /// <summary>
    /// Stores a string as an Int32 byte length followed by its UTF-16 little-endian bytes; for "ab"
    /// that is a length of 4 plus 4 bytes, so 8 is returned.
    /// </summary>
    public static Int32 Write(String value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        // The prefix written next counts bytes, not characters, which is why Read can pass it
        // straight to the byte-array reader.
        var bytes = Encoding.Unicode.GetBytes(value);
        position += BinarySerializer.Write(bytes.Length, buffer, position);
        position += BinarySerializer.Write(bytes, buffer, position);
        return position - offset;
    }

    public static Int32 Read(Byte[] buffer, Int32 offset, out String value)
    {
        Int32 position = offset;
        Int32 length;
        // The length prefix comes first; a negative or oversized value is rejected inside the
        // byte-array Read through ValidateElementCount.
        position += BinarySerializer.Read(buffer, position, out length);
        Byte[] bytes;
        position += BinarySerializer.Read(buffer, position, length, out bytes);
        value = Encoding.Unicode.GetString(bytes);
        return position - offset;
    }

    /// <summary>
    /// A range is two DateTime values in ToBinary form, 16 bytes with no header; FolderSnapshot
    /// relies on this 16 when it validates folder counts.
    /// </summary>
    internal static Int32 Write(DateRange value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        // ToBinary keeps the DateTime Kind along with the ticks, so FromBinary in Read restores
        // local or UTC values as they were.
        position += BinarySerializer.Write(value.Start.ToBinary(), buffer, position);
        position += BinarySerializer.Write(value.End.ToBinary(), buffer, position);
        return position - offset;
    }

    internal static Int32 Read(Byte[] buffer, Int32 offset, out DateRange value)
    {
        Int32 position = offset;
        Int64 startBinary;
        position += BinarySerializer.Read(buffer, position, out startBinary);
        var start = DateTime.FromBinary(startBinary);
        Int64 endBinary;
        position += BinarySerializer.Read(buffer, position, out endBinary);
        var end = DateTime.FromBinary(endBinary);
        value = new DateRange(start, end);
        return position - offset;
    }

    internal static Int32 Write(ArchiveMediaDescriptionKey value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        // Writes the header carrying ArchiveMediaDescriptionKey.SerializedSize and moves position
        // past it; Read compares that stored size to decide whether the index field follows.
        SerializationHelper.WriteHeader(
            buffer,
            ref position,
            ArchiveMediaDescriptionKey.SerializedSize);
        var key = value.ArchiveKey;
        // The two enums are written as their Int32 values, so the numeric values of ArchiveType
        // and MediaType members are part of the stored format.
        position += BinarySerializer.Write((Int32)key.ArchiveType, buffer, position);
        position += BinarySerializer.Write((Int32)key.MediaType, buffer, position);
        position += BinarySerializer.Write(key.UniqueMediaKey, buffer, position);
        position += BinarySerializer.Write(value.Index, buffer, position);
        return position - offset;
    }

    internal static Int32 Read(Byte[] buffer, Int32 offset, out ArchiveMediaDescriptionKey value)
    {
        Int32 position = offset;
        Int32 size = default;
        // ReadHeader advances position past the header and returns the stored size in size, which
        // later controls the optional index read and becomes the return value.
        SerializationHelper.ReadHeader(buffer, ref position, ref size);
        Int32 archiveTypeValue;
        position += BinarySerializer.Read(buffer, position, out archiveTypeValue);
        // The cast does not check that the number names a defined ArchiveTypes member; any Int32
        // read from the buffer is accepted.
        var archiveType = (Gardalor.NewArchive.ArchiveTypes)archiveTypeValue;
        Int32 mediaTypeValue;
        position += BinarySerializer.Read(buffer, position, out mediaTypeValue);
        var mediaType = (Gardalor.NewArchive.MediaTypes)mediaTypeValue;
        Guid sourceId;
        position += BinarySerializer.Read(buffer, position, out sourceId);
        Int32 index = 0;
        // The trailing index is read only when the header's size value equals
        // ArchiveMediaDescriptionKey.SerializedSize. Any other header leaves index at 0, so entries without the
        // index field still load.
        if (size == ArchiveMediaDescriptionKey.SerializedSize)
        {
            position += BinarySerializer.Read(buffer, position, out index);
        }
        value = new ArchiveMediaDescriptionKey(archiveType, mediaType, sourceId, index);
        // Returns the header's size rather than the bytes actually consumed, so a caller's
        // position moves by whatever size the writer recorded.
        return size;
    }

    internal static Int32 Write(ArchiveStreamKey value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        // The header carries ArchiveStreamKey.SizeInBytes; the fields follow in the order FileId,
        // Description, DriveId, FolderId, which Read consumes in the same order.
        SerializationHelper.WriteHeader(
            buffer,
            ref position,
            ArchiveStreamKey.SizeInBytes);
        position += BinarySerializer.Write(value.FileId, buffer, position);
        // The description is a nested record with its own header, so its bytes come out of its own
        // Write and are counted into position here.
        position += BinarySerializer.Write(value.Description, buffer, position);
        position += BinarySerializer.Write(value.DriveId, buffer, position);
        position += BinarySerializer.Write(value.FolderId, buffer, position);
        return position - offset + 8;
    }

    internal static Int32 Read(Byte[] buffer, Int32 offset, out ArchiveStreamKey value)
    {
        Int32 position = offset;
        Int32 size = default;
        SerializationHelper.ReadHeader(buffer, ref position, ref size);
        Guid id;
        position += BinarySerializer.Read(buffer, position, out id);
        ArchiveMediaDescriptionKey description;
        position += BinarySerializer.Read(buffer, position, out description);
        Guid serverId;
        position += BinarySerializer.Read(buffer, position, out serverId);
        Guid channelId;
        position += BinarySerializer.Read(buffer, position, out channelId);
        // The constructor takes description, server, channel, then id, so the values are passed in
        // a different order from the one in which they were read.
        value = new ArchiveStreamKey(description, serverId, channelId, id);
        return size;
    }

    internal static Int32 Write(ChunkTimeKey value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        // Time goes in ToBinary form followed by the ordinal, 16 bytes in all with no header.
        position += BinarySerializer.Write(value.Time.ToBinary(), buffer, position);
        position += BinarySerializer.Write(value.Ordinal, buffer, position);
        return position - offset;
    }

    internal static Int32 Read(Byte[] buffer, Int32 offset, out ChunkTimeKey value)
    {
        Int32 position = offset;
        Int64 timeBinary;
        position += BinarySerializer.Read(buffer, position, out timeBinary);
        var time = DateTime.FromBinary(timeBinary);
        Int64 sequence;
        // The second field is read as Int64, so the Ordinal written by Write must occupy 8 bytes
        // for the layout to match.
        position += BinarySerializer.Read(buffer, position, out sequence);
        value = new ChunkTimeKey(time, sequence);
        return position - offset;
    }

    public static Int32 Write(PointD value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        // The header carries the point's own SerializedSize, then X and Y follow as two 8-byte
        // doubles.
        SerializationHelper.WriteHeader(buffer, ref position, value.SerializedSize);
        position += BinarySerializer.Write(value.X, buffer, position);
        position += BinarySerializer.Write(value.Y, buffer, position);
        return position - offset;
    }

    public static Int32 Read(Byte[] buffer, Int32 offset, out PointD value)
    {
        Int32 position = offset;
        Int32 size = default;
        SerializationHelper.ReadHeader(buffer, ref position, ref size);
        Double x;
        position += BinarySerializer.Read(buffer, position, out x);
        Double y;
        position += BinarySerializer.Read(buffer, position, out y);
        value = new PointD(x, y);
        // Returns the size recorded in the header; the two doubles read after it are not checked
        // against that size.
        return size;
    }

    internal static Int32 Write(FileIdentity value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        // Field order is Created, Volume, Length, FileId, VolumeId, Policy; Read takes the first
        // two as ChunkTimeKey, the length as Int64 and the policy as a PointD with its own header.
        SerializationHelper.WriteHeader(buffer, ref position, value.Size);
        position += BinarySerializer.Write(value.Created, buffer, position);
        position += BinarySerializer.Write(value.Volume, buffer, position);
        position += BinarySerializer.Write(value.Length, buffer, position);
        position += BinarySerializer.Write(value.FileId, buffer, position);
        position += BinarySerializer.Write(value.VolumeId, buffer, position);
        position += BinarySerializer.Write(value.Policy, buffer, position);
        return position - offset;
    }

    internal static Int32 Read(Byte[] buffer, Int32 offset, out FileIdentity value)
    {
        Int32 position = offset;
        Int32 size = default;
        SerializationHelper.ReadHeader(buffer, ref position, ref size);
        ChunkTimeKey timestamp;
        position += BinarySerializer.Read(buffer, position, out timestamp);
        ChunkTimeKey volume;
        position += BinarySerializer.Read(buffer, position, out volume);
        Int64 length;
        position += BinarySerializer.Read(buffer, position, out length);
        Guid fileId;
        position += BinarySerializer.Read(buffer, position, out fileId);
        Guid volumeId;
        position += BinarySerializer.Read(buffer, position, out volumeId);
        PointD policy;
        position += BinarySerializer.Read(buffer, position, out policy);
        // The constructor takes volumeId before fileId, so the two Guids are passed swapped
        // relative to the order in which they were read.
        value = new FileIdentity(timestamp, volume, length, volumeId, fileId, policy);
        return size;
    }

    internal static Int32 Write(FolderSnapshot value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        SerializationHelper.WriteHeader(
            buffer,
            ref position,
            value.Size);
        // Each list is written as an Int32 count followed by its elements; files come first, then
        // folders, and Read expects that order.
        position += BinarySerializer.Write(value.Files.Length, buffer, position);
        foreach (var file in value.Files)
        {
            position += BinarySerializer.Write(file, buffer, position);
        }
        position += BinarySerializer.Write(value.Folders.Length, buffer, position);
        foreach (var folder in value.Folders)
        {
            position += BinarySerializer.Write(folder, buffer, position);
        }
        return position - offset;
    }

    internal static Int32 Read(Byte[] buffer, Int32 offset, out FolderSnapshot value)
    {
        Int32 position = offset;
        Int32 size = default;
        SerializationHelper.ReadHeader(buffer, ref position, ref size);
        Int32 fileCount;
        position += BinarySerializer.Read(buffer, position, out fileCount);
        // The 16 is the serialized size of one ChunkTimeKey: an 8-byte time followed by an
        // 8-byte sequence.
        ValidateElementCount(fileCount, buffer, position, 16);
        // The ValidateElementCount check above guarantees fileCount is non-negative and that
        // fileCount times 16 bytes fit in what remains, so this allocation cannot be driven past
        // the buffer size.
        var files = new ChunkTimeKey[fileCount];
        for (var index = 0; index < fileCount; index++)
        {
            position += BinarySerializer.Read(buffer, position, out files[index]);
        }
        Int32 folderCount;
        position += BinarySerializer.Read(buffer, position, out folderCount);
        // Folders are DateRange values, also 16 bytes each, so the same element size is checked;
        // with 40 bytes left, a count of 3 fails because 40 / 16 is 2.
        ValidateElementCount(folderCount, buffer, position, 16);
        var folders = new DateRange[folderCount];
        for (var index = 0; index < folderCount; index++)
        {
            position += BinarySerializer.Read(buffer, position, out folders[index]);
        }
        value = new FolderSnapshot(files, folders);
        return size;
    }

    internal static Int32 Write(
        ArchiveRecord record, FolderSnapshot snapshot, Byte[] buffer, Int32 offset)
    {
        var position = offset;
        SerializationHelper.WriteHeader(
            buffer,
            ref position,
            record.SerializedSize + snapshot.Size);
        // The record's header, its status as an Int32, its version and then the snapshot follow in
        // that order; the Read overload that outputs a handle consumes an ArchiveStreamKey, an
        // Int32 status, a FileIdentity and a FolderSnapshot at those positions.
        position += BinarySerializer.Write(record.GetHeader(), buffer, position);
        position += BinarySerializer.Write((Int32)record.Status, buffer, position);
        position += BinarySerializer.Write(record.GetVersion(), buffer, position);
        position += BinarySerializer.Write(snapshot, buffer, position);
        return position - offset;
    }

    internal static Int32 Read(
        Byte[] buffer, Int32 offset, out IntPtr handle, out FolderSnapshot snapshot, out Guid serverId)
    {
        Int32 position = offset;
        Int32 size = default;
        SerializationHelper.ReadHeader(buffer, ref position, ref size);
        ArchiveStreamKey key;
        position += BinarySerializer.Read(buffer, position, out key);
        // The DriveId of the stored key is handed back as serverId so that ReadFileCollection can
        // compare it against the server it is loading for.
        serverId = key.DriveId;
        Int32 statusValue;
        position += BinarySerializer.Read(buffer, position, out statusValue);
        var status = (Gardalor.NewArchive.FileStatuses)statusValue;
        FileIdentity identity;
        position += BinarySerializer.Read(buffer, position, out identity);
        position += BinarySerializer.Read(buffer, position, out snapshot);
        // The native handle is built only after every field has been read, so a failure partway
        // through leaves no handle allocated for this entry.
        handle = ArchiveRecord.AllocateNative(key, status, identity);
        return size;
    }

    internal static Int32 Write(ServerIdName value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        SerializationHelper.WriteHeader(
            buffer,
            ref position,
            value.SerializedSize);
        position += BinarySerializer.Write(value.First, buffer, position);
        position += BinarySerializer.Write(value.Second, buffer, position);
        return position - offset;
    }

    internal static Int32 Read(Byte[] buffer, Int32 offset, out ServerIdName value)
    {
        Int32 position = offset;
        Int32 size = default;
        SerializationHelper.ReadHeader(buffer, ref position, ref size);
        Guid first;
        position += BinarySerializer.Read(buffer, position, out first);
        Guid second;
        position += BinarySerializer.Read(buffer, position, out second);
        value = new ServerIdName(first, second);
        return size;
    }

    internal static Int32 Write(
        ArchiveIndex index, FolderSnapshot[] snapshots, Byte[] buffer, Int32 offset)
    {
        var position = offset;
        SerializationHelper.WriteHeader(
            buffer,
            ref position,
            index.Size + snapshots.Sum(fileLink => fileLink.Size));
        position += BinarySerializer.Write(index.Folder, buffer, position);
        position += BinarySerializer.Write(index.Handles.Length, buffer, position);
        // Each handle is paired with the snapshot at the same position, so snapshots must have at
        // least as many entries as index.Handles or the indexer throws.
        for (var item = 0; item < index.Handles.Length; item++)
        {
            // The stored handle is turned back into a managed record before it is written, because
            // only the record form exposes the header, status and version.
            var record = ArchiveRecord.FromNative(index.Handles[item]);
            position += BinarySerializer.Write(record, snapshots[item], buffer, position);
        }
        return position - offset;
    }

    internal static Int32 ReadFileCollection(
        Byte[] buffer, Int32 offset, Guid serverId, out ArchiveIndex index, out FolderSnapshot[] snapshots)
    {
        Int32 position = offset;
        Int32 size = default;
        SerializationHelper.ReadHeader(buffer, ref position, ref size);
        ServerIdName link;
        position += BinarySerializer.Read(buffer, position, out link);
        Int32 count;
        position += BinarySerializer.Read(buffer, position, out count);
        // The element size of 1 checks only that count is non-negative and no larger than the
        // bytes remaining, which is a loose upper bound since each entry is far larger than one
        // byte.
        ValidateElementCount(count, buffer, position, 1);
        var handles = new IntPtr[count];
        snapshots = new FolderSnapshot[count];
        for (var item = 0; item < count; item++)
        {
            Guid storedServerId;
            // Each entry produces a freshly allocated native handle along with its snapshot and
            // the server id it was saved under.
            position += BinarySerializer.Read(buffer, position, out handles[item], out snapshots[item], out storedServerId);
            if (storedServerId != serverId)
            {
                // An entry saved under a different server is rewritten in place so that its key
                // carries the serverId this collection is being loaded for; matching entries are
                // left untouched.
                RebindServer(handles[item], serverId);
            }
        }
        index = new ArchiveIndex(link, handles);
        return size;
    }

    internal static Int32 Write(RecordTable value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        SerializationHelper.WriteHeader(
            buffer,
            ref position,
            value.SerializedSize);
        // The table is stored as a count followed by key and record pairs, each key an
        // ArchiveMediaDescriptionKey and each value a StoredRecord, both carrying their own
        // headers.
        position += BinarySerializer.Write(value.Pairs.Length, buffer, position);
        foreach (var pair in value.Pairs)
        {
            var key = pair.Key;
            position += BinarySerializer.Write(key, buffer, position);
            var record = pair.Value;
            position += BinarySerializer.Write(record, buffer, position);
        }
        return position - offset;
    }

    internal static Int32 Read(Byte[] buffer, Int32 offset, out RecordTable value)
    {
        Int32 position = offset;
        Int32 size = default;
        SerializationHelper.ReadHeader(buffer, ref position, ref size);
        Int32 count;
        position += BinarySerializer.Read(buffer, position, out count);
        // The count is checked only against a fixed range of 0 to 500000 inclusive, not against
        // the bytes remaining in the buffer.
        ValidateCount(count);
        var pairs = new KeyValuePair<ArchiveMediaDescriptionKey, StoredRecord>[count];
        for (var item = 0; item < count; item++)
        {
            ArchiveMediaDescriptionKey key;
            position += BinarySerializer.Read(buffer, position, out key);
            StoredRecord record;
            position += BinarySerializer.Read(buffer, position, out record);
            // Pairs keep the order in which they were stored; duplicate keys are not detected here
            // and pass straight to RecordTable.
            pairs[item] = new KeyValuePair<ArchiveMediaDescriptionKey, StoredRecord>(key, record);
        }
        value = new RecordTable(pairs);
        return size;
    }

    internal static Int32 Write(StoredRecord value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        SerializationHelper.WriteHeader(
            buffer,
            ref position,
            value.SerializedSize);
        // Kind is a PointD, Key a Guid and Label a length-prefixed UTF-16 string, in that order.
        position += BinarySerializer.Write(value.Kind, buffer, position);
        position += BinarySerializer.Write(value.Key, buffer, position);
        position += BinarySerializer.Write(value.Label, buffer, position);
        return position - offset;
    }

    internal static Int32 Read(Byte[] buffer, Int32 offset, out StoredRecord value)
    {
        Int32 position = offset;
        Int32 size = default;
        SerializationHelper.ReadHeader(buffer, ref position, ref size);
        PointD kind;
        position += BinarySerializer.Read(buffer, position, out kind);
        Guid key;
        position += BinarySerializer.Read(buffer, position, out key);
        String label;
        position += BinarySerializer.Read(buffer, position, out label);
        // Only kind, key and label come from the stream; the fourth constructor argument is always
        // null for loaded records.
        value = new StoredRecord(kind, key, label, null);
        return size;
    }

    internal static Int32 Write(FolderKey value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        SerializationHelper.WriteHeader(
            buffer,
            ref position,
            value.ByteSize);
        // The description is written with its own header, so on reading it ends at the size
        // recorded for it rather than at the bytes its fields used.
        position += BinarySerializer.Write(value.Description, buffer, position);
        position += BinarySerializer.Write(value.FolderId, buffer, position);
        return position - offset;
    }

    internal static Int32 Read(Byte[] buffer, Int32 offset, out FolderKey value)
    {
        Int32 position = offset;
        Int32 size = default;
        SerializationHelper.ReadHeader(buffer, ref position, ref size);
        ArchiveMediaDescriptionKey description;
        position += BinarySerializer.Read(buffer, position, out description);
        Guid folderId;
        position += BinarySerializer.Read(buffer, position, out folderId);
        value = new FolderKey(description, folderId);
        return size;
    }

    internal static Int32 Write(GuidArrayRecord value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        SerializationHelper.WriteHeader(
            buffer,
            ref position,
            value.SerializedSize);
        // The child FolderKey goes first, then an Int32 count and the Guids, each 16 bytes.
        position += BinarySerializer.Write(value.Child, buffer, position);
        position += BinarySerializer.Write(value.Guids.Length, buffer, position);
        foreach (var guid in value.Guids)
        {
            position += BinarySerializer.Write(guid, buffer, position);
        }
        return position - offset;
    }

    internal static Int32 Read(Byte[] buffer, Int32 offset, out GuidArrayRecord value)
    {
        Int32 position = offset;
        Int32 size = default;
        SerializationHelper.ReadHeader(buffer, ref position, ref size);
        FolderKey child;
        position += BinarySerializer.Read(buffer, position, out child);
        Int32 count;
        position += BinarySerializer.Read(buffer, position, out count);
        // Uses 16 as the element size because each Guid takes exactly 16 bytes, so a count larger
        // than the remaining bytes divided by 16 is rejected before allocation.
        ValidateElementCount(count, buffer, position, 16);
        var guids = new Guid[count];
        for (var item = 0; item < count; item++)
        {
            position += BinarySerializer.Read(buffer, position, out guids[item]);
        }
        // The constructor takes the Guids before the child, the reverse of the stream order.
        value = new GuidArrayRecord(guids, child);
        return size;
    }

    internal static Int32 Write(ArchiveHeader value, Byte[] buffer, Int32 offset)
    {
        Int32 position = offset;
        // The header has no size prefix: it is the magic bytes, the Id key, then DataOffset and
        // IndexOffset as 8-byte values.
        position += BinarySerializer.Write(
            ArchiveHeader.Magic,
            buffer,
            position);
        position += BinarySerializer.Write(value.Id, buffer, position);
        position += BinarySerializer.Write(value.DataOffset, buffer, position);
        position += BinarySerializer.Write(value.IndexOffset, buffer, position);
        return position - offset;
    }

    internal static Int32 Read(Byte[] buffer, Int32 offset, out ArchiveHeader header)
    {
        Int32 position = offset;
        ArchiveStreamKey stamp;
        Int64 headerOffset, length;
        Byte[] signature;
        position += BinarySerializer.Read(
            buffer,
            position,
            ArchiveHeader.Magic.Length,
            out signature);
        // Every signature byte must equal ArchiveHeader.Magic at the same position, or the
        // header is rejected before any other field is read.
        if (
            signature.Where(
                (item, index) =>
                    {
                        return !(item == ArchiveHeader.Magic[index]);
                    }).Any())
        {
            throw new Gardalor.NewArchive.ArchiveInternalException("Заголовок ссылки не прошел валидацию.");
        }
        // After the magic matches, the stream key is read, then the two Int64 fields in the order
        // in which Write placed DataOffset and IndexOffset.
        position += BinarySerializer.Read(buffer, position, out stamp);
        position += BinarySerializer.Read(buffer, position, out headerOffset);
        position += BinarySerializer.Read(buffer, position, out length);
        header = new ArchiveHeader(headerOffset, length, stamp);
        // Unlike the header-based records, this returns the bytes actually consumed, since no size
        // value is stored.
        return position - offset;
    }

    private static void RebindServer(IntPtr handle, Guid serverId)
    {
        // The handle's current record provides the description, folder and file ids, so only the
        // server slot of the key changes.
        var record = ArchiveRecord.FromNative(handle);
        var key = record.GetHeader();
        var rebound = new ArchiveStreamKey(key.Description, serverId, key.FolderId, key.FileId);
        // Writes the new key back through the same handle with the record's existing status and
        // version, so callers keep using the handle they already hold.
        ArchiveRecord.WriteNative(handle, rebound, record.Status, record.GetVersion());
    }

    private static void ValidateElementCount(Int32 count, Byte[] buffer, Int32 position, Int32 elementSize)
    {
        // Dividing the remaining bytes by elementSize instead of multiplying count avoids Int32
        // overflow; the position checks run before the subtraction so that it cannot go negative.
        if (count < 0 || position < 0 || position > buffer.Length || count > (buffer.Length - position) / elementSize)
        {
            throw new Gardalor.NewArchive.ArchiveInternalException(
                $"element count dont pass validation actual = {count}, available = {buffer.Length - position}");
        }
    }

    private static void ValidateCount(Int32 count)
    {
        const Int32 min = 0;
        const Int32 max = 500000;
        // Both bounds are inclusive: 0 and 500000 pass, while -1 or 500001 throw.
        if (count < min || count > max)
        {
            throw new Gardalor.NewArchive.ArchiveInternalException(
                $"mediaDescriptionCount dont pass validation actual = {count}, min = {min}, max = {max}");
        }
    }
}
