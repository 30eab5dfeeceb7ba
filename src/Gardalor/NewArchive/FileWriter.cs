/*
 * ArchiveTimestamp stores a DateTime in its binary form plus a sequence number and matches another
 * stamp only when both parts agree. ArchiveWriterBase appends media chunks to one archive file
 * under a lock. The first write puts a header serialized from the tracker's FileIdentity. Each
 * chunk is then built with the current and previous offsets, checked for space, written by the
 * subclass and recorded in WriteHistoryTracker, and the updated FileIdentity is written back to
 * the native record. Marks and segments are published through Notifier.SetLinks when the file
 * fills, time jumps, about once per second, and on dispose.
 */
using System;
using CameraMetaWithVideoData = FileMediaChunkReadState; // the chunk to write with its index
using VideoPrimitivesHelpers = FileMediaChunkHeaderFactory311; // the chunk's header and data as written
namespace Gardalor.NewArchive
{
	using Gardalor;

	internal struct ArchiveTimestamp
	{
		/// <summary>
		/// ToBinary keeps the DateTimeKind, so Time comes back with the same kind it was created
		/// with.
		/// </summary>
		readonly long _timeBinary;
		public readonly long Sequence;

		public DateTime Time { get { return DateTime.FromBinary(_timeBinary); } }

		public ArchiveTimestamp(DateTime time, long sequence)
		{
			_timeBinary = time.ToBinary();
			Sequence = sequence;
		}

		/// <summary>
		/// Two 8-byte longs.
		/// </summary>
		public int Size { get { return 16; } }

		/// <summary>
		/// Returns false for null or any other type; DateTime.Equals compares ticks only, so the
		/// kinds of the two times are not compared.
		/// </summary>
		public bool MatchesOther(object other)
		{
			if (!(other is ArchiveTimestamp))
				return false;
			var otherStamp = (ArchiveTimestamp)other;
			return Time.Equals(otherStamp.Time) && Sequence == otherStamp.Sequence;
		}
	}

	// Записываемый файл.
	internal abstract class ArchiveWriterBase: IDisposable, IShrinkableArchive
	{
		public FileAccessEvent Archive() { return source; }
		public bool IsClosed() { return _isFinished; }

		#region Private fields
		/// <summary> Информация о добавленных файлах.</summary>
		readonly WriteHistoryTracker _writeHistory;
		readonly Gardalor.IBytesMemoryManager _bytesStore;

		/// <summary>
		/// MinValue means nothing has been written yet, which HasPendingData treats as no pending
		/// data.
		/// </summary>
		DateTime _lastWriteTime = DateTime.MinValue;

		/// <summary> Размер предыдущего файла. </summary>
		long _previousFileSize = -1;

		/// <summary> Размер текущего файла. </summary>
		long _currentFileSize;

		readonly FileAccessEvent source;

		/// <summary>
		/// Passed by ref to TimeoutChecks.RestartIfElapsed with TimeOffsetCheckDelayMs; each time
		/// that returns true, the links are republished after a write.
		/// </summary>
		int _lastWriteTimeForLongTimeOffsetStopwatchTotalMs;
		const int TimeOffsetCheckDelayMs = 1000;

		/// <summary>
		/// Set once a chunk does not fit; later writes are then refused.
		/// </summary>
		bool _isFinished;
		/// <summary>
		/// True right after links are published and reset after every successful write, so
		/// DisposeResources republishes only when something was written since.
		/// </summary>
		bool _fileClosedForWriting;
		protected readonly ILinkTable Notifier;

		/// <summary>
		/// Shared by OpenRecord and DisposeResources; Monitor is reentrant, so the DisposeResources
		/// call inside OpenRecord does not block.
		/// </summary>
		readonly object _lockObj = new object();
		#endregion

		protected ArchiveWriterBase(FileAccessEvent fileInfo, IBytesMemoryManager bytesStore, ILinkTable lay)
		{
			_writeHistory = new WriteHistoryTracker(fileInfo.Record.GetVersion());
			source = fileInfo;
			_bytesStore = bytesStore;
			Notifier = lay;
		}

		#region WriteMediaHeaderAndPayload
		public WritingResult OpenRecord(CameraMetaWithVideoData metaWithVideoData)
		{
			lock (_lockObj)
			{
				var header1 = metaWithVideoData.Chunk;
				var header = header1.DataFromSql;
				_lastWriteTime = DateTime.UtcNow;
				// Volume.Time holds the time of the last recorded chunk. For example, a last chunk
				// at 10:00 and a new one at 10:25 differ by 25 minutes, which is more than 20, so
				// links are published and nothing is written.
				if (_currentFileSize > 0 && Math.Abs((header.TimeStamp - _writeHistory.CurrentInfo.Volume.Time).TotalMinutes) > 20)
				{
					CloseFileForWriting();
					return new WritingResult(WritingStatuses.AbnormalTimeOffset);
				}
				// Checked after the time test, so a finished writer can still answer
				// AbnormalTimeOffset.
				if (_isFinished)
					return new WritingResult(WritingStatuses.FileAlreadyClosedForWriting);
				var lastUpdate = header.TimeStamp;
				// After the header is written, the size becomes the position returned for it.
				if (_currentFileSize == 0)
				{
					var headerBytes = GetMediaHeaderBytes();
					_currentFileSize = WriteMediaHeaderBytes(headerBytes);
				}
				WritingResult currentFileSize;
				var timer = new ArchiveTimer(1500);
				timer.RegisterPath("");
				// The chunk buffer is disposed at the end of this block, whether or not it was
				// written.
				using (var buffer = VideoPrimitivesHelpers.CreateFileMediaChunk(metaWithVideoData, _currentFileSize, _previousFileSize, _bytesStore))
				{
					timer.UnregisterPath("MediaHeaderUtils.GetMediaHeaderAndPayloadBytes");
					timer.RegisterPath("");
					var hasSpaceToWriteBytes = HasSpaceToWriteBytes(buffer.Length);
					timer.UnregisterPath("HasSpaceToWriteBytes ");
					// The base DisposeResources returns at once here because the links were just
					// published; overrides may still release storage.
					if (!hasSpaceToWriteBytes)
					{
						_isFinished = true;
						CloseFileForWriting();
						timer.RegisterPath("");
						DisposeResources();
						timer.UnregisterPath("CloseFileForWriting()");
						return new WritingResult(WritingStatuses.FileAlreadyClosedForWriting);
					}
					// Built before the write, so it carries the chunk's start offset and length.
					currentFileSize = new WritingResult(WritingStatuses.Success, new ArchiveHeader(_currentFileSize, buffer.Length, source.Record.GetHeader()));
					var previousFileSize = _currentFileSize;
					timer.RegisterPath("");
					_currentFileSize = WriteSegment(buffer.Buffer, buffer.Offset, buffer.Length);
					timer.UnregisterPath("WriteMediaHeaderAndPayload");
					// Updated only after WriteSegment returns, so an exception leaves both offsets
					// unchanged.
					_previousFileSize = previousFileSize;
				}
				timer.RegisterPath("");
				// _previousFileSize now holds the start offset of the chunk just written; a frame that
				// depends on others gets no mark (as FileRecovery: record Size > 0).
				_writeHistory.RecordWrite(header1.DataFromSql.DependenciesCount > 0, lastUpdate, _previousFileSize);
				_fileClosedForWriting = false;
				if (TimeoutChecks.RestartIfElapsed(ref _lastWriteTimeForLongTimeOffsetStopwatchTotalMs, TimeOffsetCheckDelayMs))
					CloseFileForWriting();
				// The record is read back so that its header and status are rewritten unchanged
				// alongside the new FileIdentity.
				var info = ArchiveRecord.FromNative(source.Pointer);
				ArchiveRecord.WriteNative(source.Pointer, info.GetHeader(), info.Status, _writeHistory.CurrentInfo);
				timer.UnregisterPath("_fileLinksUpdater.Update");
				return currentFileSize;
			}
		}
		#endregion

		#region CloseFileForWriting 
		void CloseFileForWriting()
		{
			_fileClosedForWriting = true;
			Notifier.SetLinks(source.Pointer, new FolderSnapshot(_writeHistory.Marks, _writeHistory.Segments));
		}
		#endregion

		#region LongTimeSinceLastMediaDataWriting
		public bool HasPendingData()
		{
			// True only after at least one write and once 2 minutes (120000 ms) have passed since
			// the latest one.
			return _lastWriteTime != DateTime.MinValue && DateExtension.IsTimeExpired(DateTime.UtcNow, _lastWriteTime, 2 * 60 * 1000, true);
		}
		#endregion

		#region Dispose methods
		protected virtual void DisposeResources()
		{
			lock (_lockObj)
			{
				if (_fileClosedForWriting)
					return;
				CloseFileForWriting();
			}
		}

		public abstract void ShrinkFile(out long shrinkedBytes);

		/// <summary>
		/// Subclasses report whether length more bytes fit at the current position; false ends the
		/// file.
		/// </summary>
		protected abstract bool HasSpaceToWriteBytes(int length);

		public abstract void Dispose();
		#endregion

		#region Methods for writing (WriteSegment and WriteMediaHeaderBytes)
		/// <summary>
		/// Must return the end offset after the write, which becomes _currentFileSize.
		/// </summary>
		protected abstract long WriteSegment(byte[] bytes, int index, int count);

		protected abstract long WriteMediaHeaderBytes(byte[] bytes);
		#endregion

		#region GetMediaHeaderBytes
		byte[] GetMediaHeaderBytes()
		{
			// The buffer is sized by FileIdentity.Size and filled from offset 0.
			var bytes = new byte[_writeHistory.CurrentInfo.Size];
			BinarySerializer.Write(_writeHistory.CurrentInfo, bytes, 0);
			return bytes;
		}
		#endregion
	}
}
