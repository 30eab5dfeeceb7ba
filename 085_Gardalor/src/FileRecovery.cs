/*
 * Rebuilds a file's write history from its stored bytes. It reads an identity header, then walks
 * record headers one after another and feeds each to a WriteHistoryTracker. It ends by returning a
 * snapshot of marks and segments and a native record allocated in reading state.
 */
using System;
using _SBM_Client;
using Gardalor.NewArchive;

internal static class FileRecovery
{
	public static bool TryRecover(ArchiveStreamKey key, IFrameStream stream, out IntPtr handle, out FolderSnapshot snapshot, out long validLength)
	{
		validLength = 0L;
		handle = IntPtr.Zero;
		snapshot = null;
		try
		{
			FileIdentity identity = default(FileIdentity);
			byte[] buffer = stream.ReadBytes(identity.Size);
			validLength = stream.Length;
			try
			{
				BinarySerializer.Read(buffer, 0, out identity);
			}
			catch (Exception)
			{
				return false;
			}
			WriteHistoryTracker tracker = new WriteHistoryTracker(identity);
			int offset = identity.Size;
			while (true)
			{
				StoredRecord2 record = new StoredRecord2((long)offset);
				// Too few bytes for another header ends the scan with validLength left at the full
				// stream length.
				if (offset + StoredRecord2.SerializedSize > validLength)
				{
					break;
				}
				bool valid = true;
				try
				{
					buffer = stream.ReadBytes(StoredRecord2.SerializedSize);
					record.ReadFrom(buffer, 0);
				}
				catch (Exception)
				{
					valid = false;
				}
				// A header passes only if it names its own offset and its check field equals
				// offset + Sequence + HeaderSize, which is also the next offset; offset 100, size
				// 32 and Sequence 500 need 632.
				valid &= record.Offset == offset && record.HeaderSize == StoredRecord2.SerializedSize && record.CreatedTicks == (long)offset + (long)record.Sequence + record.HeaderSize;
				if (!valid)
				{
					validLength = offset;
					break;
				}
				bool hasData = record.Size > 0;
				tracker.RecordWrite(hasData, record.Timestamp, offset);
				offset += record.HeaderSize + record.Sequence;
				stream.Position = offset;
			}
			snapshot = new FolderSnapshot(tracker.Marks, tracker.Segments);
			handle = ArchiveRecord.AllocateNative(key, FileStatuses.Reading, tracker.CurrentInfo);
			return true;
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка при восстановлении файла.");
			return false;
		}
	}
}
