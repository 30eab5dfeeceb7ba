/*
 * Reads one file's records out of an archive frame stream: a record header is read at a given
 * offset and checked, then the chunk body after it is read and turned into a RecordSnapshot. If
 * the body carries an archive header, the actual bytes are read from another drive's stream, found
 * through filesById. Stream reads run inside a cursor from readLock, while CurrentFile,
 * GetFileLinks and Dispose lock syncRoot and throw once disposed.
 */
using System;
using System.Collections.Generic;
using Gardalor.NewArchive;
using ChunkEntry = ChunkKey; // a chunk read from a record, under its built name


/// <summary>
/// Обёртка для простого чтения файлов архива
/// </summary>
internal partial class ArchiveFileReader : FileReaderBase 
{
	/// <summary>
	/// Возвращает описание файла
	/// </summary>
	public override FileAccessEvent CurrentFile
	{
		get
		{
			lock (syncRoot)
			{
				if (disposed) throw new ObjectDisposedException("FileReader");
				return source;
			}
		}
	}
	
    /// <summary>
    /// Возвращает внешние ссылки файла
    /// </summary>
    public override FolderSnapshot GetFileLinks()
	{
		lock (syncRoot)
        {
            if (disposed) throw new ObjectDisposedException("FileReader");
            // Once loaded, links are served from this cache until Dispose clears it.
            if (fileLinks != null) return fileLinks;

            IntPtr fileLinksTargetPosition = source.Pointer;

            var retval = index.GetLinks(fileLinksTargetPosition);

            // The index is tried first and the loader second; if both give null, an empty snapshot
            // is cached so later calls skip both lookups.
            fileLinks = retval ?? linkLoader.LoadFileLinks(source);
            fileLinks = fileLinks 
                ?? new FolderSnapshot(new ChunkTimeKey[0], new DateRange[0]);
            
			return fileLinks;
		}
	}

    public ArchiveFileReader(IFrameStream stream, FileAccessEvent source, IFileLinkLoader linkLoader, ICursorProvider readLock, ILinkTable index, Dictionary<Guid, DriveCacheService> filesById)
        : base(index, filesById)
    {
        this.stream = stream;
        this.source = source;
        this.linkLoader = linkLoader;
        this.readLock = readLock;
    }

    /// <summary>
    /// Загружает заголовок данных
    /// </summary>
    /// <param name="targetOffset">Сдвиг заголовка данных</param>
    protected override StoredRecord2 GetFileLinkByFilePosition(long targetOffset)
    {
        StoredRecord2 dataBlockHeader = new StoredRecord2(targetOffset);
        byte[] headerBlock;

        // Seeking and reading share one cursor, so the position set just before the read is the
        // one used.
        using (readLock.GetCursor())
        {
            stream.Position = targetOffset;
            headerBlock = stream.ReadBytes(StoredRecord2.SerializedSize);
        }

        dataBlockHeader.ReadFrom(headerBlock, 0);

        // A valid header stores its own offset and the expected header size: read at 4096, Offset
        // must be 4096 or the read is treated as misplaced.
        if ((dataBlockHeader.Offset != targetOffset) || (dataBlockHeader.HeaderSize != StoredRecord2.SerializedSize))
            throw new Gardalor.NewArchive.ArchiveInternalException(
                "Заголовок данных не прошел валидацию");

        return dataBlockHeader;
    }

    /// <summary>
    /// Загружает данные блока
    /// </summary>
    /// <param name="targetOffset">Сдвиг заголовка данных</param>
    protected override RecordSnapshot ReadChunkData(long targetOffset)
    {
        StoredRecord2 dataBlockHeader = new StoredRecord2(targetOffset);
        byte[] headerBlock;
        MediaChunk valueHeader;
        ChunkEntry chunkEntry;

        using (readLock.GetCursor())
        {
            stream.Position = targetOffset;
            byte[] header = stream.ReadBytes(StoredRecord2.SerializedSize);
            dataBlockHeader.ReadFrom(header, 0);

            if ((dataBlockHeader.Offset != targetOffset) || (dataBlockHeader.HeaderSize != StoredRecord2.SerializedSize))
                throw new Gardalor.NewArchive.ArchiveInternalException(
                    "Заголовок данных не прошел валидацию");

            // The body starts right after the header, and Sequence gives its length in bytes.
            stream.Position = dataBlockHeader.Offset + dataBlockHeader.HeaderSize;

            headerBlock = stream.ReadBytes(dataBlockHeader.Sequence);
        }

        valueHeader = MediaChunk.FromBytes(headerBlock);

        // With this magic present, the chunk only points at data kept in another stream.
        if (ArchiveHeader.HasValidMagic(valueHeader.UndecodedUserData))
        {
            ArchiveHeader archiveHeader;
            BinarySerializer.Read(valueHeader.UndecodedUserData.Buffer, valueHeader.UndecodedUserData.Offset, out archiveHeader);

            using (IFrameStream chunkStream = filesById[archiveHeader.Id.DriveId].StorageDrive.OpenStream(archiveHeader.Id))
            {
                // Skips the record header there and reads IndexOffset minus the header size bytes;
                // with DataOffset 1000 the read begins at 1000 plus that size.
                chunkStream.Position = archiveHeader.DataOffset + StoredRecord2.SerializedSize;
                headerBlock = chunkStream.ReadBytes((int)archiveHeader.IndexOffset - StoredRecord2.SerializedSize);
            }

            // The first chunk is disposed before its replacement is parsed from the new bytes.
            valueHeader.Dispose();
            valueHeader = MediaChunk.FromBytes(headerBlock);
        }

        // CurrentFile takes syncRoot and throws if the reader is already disposed.
        valueHeader.Description = CurrentFile.Record.GetHeader().Description.ArchiveKey;
        valueHeader.DataFromSql.TimeStamp = dataBlockHeader.Timestamp;
        valueHeader.DataFromSql.DependenciesCount = dataBlockHeader.Size;

        // The header's Checksum becomes the chunk index of the returned key.
        chunkEntry = new ChunkEntry(valueHeader) {ChunkIndex = dataBlockHeader.Checksum};

        return new RecordSnapshot
                   {Record = dataBlockHeader, Key = chunkEntry};
    }

    public override void Dispose()
    {
        lock (syncRoot)
        {
            // A second Dispose call returns here without touching the stream again.
            if (disposed)
                return;

            fileLinks = null;
            linkLoader = null;
            stream.Dispose ();

            base.Dispose();
        }
	}
}
