/*
 * Builds one buffer holding a serialized StoredRecord2 header followed by the chunk's metadata.
 * The header carries the previous chunk end, the metadata size, the down position, the chunk's
 * time stamp, its dependency count and the state's chunk index. Its Version is set to the header
 * size and its created ticks to the position just past this chunk, both before the header is
 * written. An ArchiveTimer brackets each step with labelled RegisterPath and UnregisterPath calls.
 */
using Gardalor;
using Gardalor.NewArchive;
using System;
internal class FileMediaChunkHeaderFactory311
{
    public static IReferencedBytes CreateFileMediaChunk(FileMediaChunkReadState state, long prevChunkEndPosition, long chunkDownPosition, IBytesMemoryManager bytesMemoryManager)
    {
        MediaChunk chunk = state.Chunk;
        var validPxlChunksTimeRange = chunk.DataFromSql; // one frame: its time is the range
        ArchiveTimer currentDebugInfo = new ArchiveTimer(1500);
        currentDebugInfo.RegisterPath("");
        int dbDceMetaDataSize = chunk.GetSize();
        StoredRecord2 mediaHeader = new StoredRecord2(prevChunkEndPosition, dbDceMetaDataSize, chunkDownPosition, validPxlChunksTimeRange.TimeStamp, validPxlChunksTimeRange.DependenciesCount, state.ChunkIndex);
        currentDebugInfo.UnregisterPath("new FileMediaChunkHeader");
        currentDebugInfo.RegisterPath("");
        mediaHeader.SetVersion(StoredRecord2.SerializedSize);
        currentDebugInfo.UnregisterPath("SetHeaderTotalLength");
        // The total length is the header size plus the metadata size, e.g. a 64-byte header and
        // 1000 bytes of metadata give 1064; the same value sizes the buffer.
        int totalLength = mediaHeader.Version + dbDceMetaDataSize;
        currentDebugInfo.RegisterPath("");
        // The position after this chunk, e.g. 4096 + 1064 = 5160; it must be set before WriteTo so
        // that it is serialized.
        mediaHeader.SetCreatedTicks(prevChunkEndPosition + totalLength);
        currentDebugInfo.UnregisterPath("SetNextFilePosition");
        currentDebugInfo.RegisterPath("");
        IReferencedBytes referencedBytes = bytesMemoryManager.CreateReferencedBytes(totalLength);
        currentDebugInfo.UnregisterPath(string.Format("bytesMemoryManager.CreateReferencedBytes in bytes = {0}", totalLength));
        currentDebugInfo.RegisterPath("");
        mediaHeader.WriteTo(referencedBytes.Buffer, referencedBytes.Offset);
        currentDebugInfo.UnregisterPath("mediaHeader.ToBytes, mediaHeadeLength");
        currentDebugInfo.RegisterPath("");
        byte[] buffer = referencedBytes.Buffer;
        // The metadata starts right after the header within the buffer's slice, so the slice
        // Offset is added.
        int offset = referencedBytes.Offset + mediaHeader.Version;
        chunk.WriteMetaDataTo(buffer, offset);
        currentDebugInfo.UnregisterPath(string.Format("Buffer.BlockCopy in bytes = {0}", totalLength));
        return referencedBytes;
    }
}
