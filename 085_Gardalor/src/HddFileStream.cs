/*
 * Wraps a FileStream opened either read-only or for writing and keeps its own copy of position and
 * length under one lock used by every instance member. Write mode creates the directory if needed
 * and creates the file, or reopens it in recovery mode. It then presizes the file, timing each
 * step with an ArchiveTimer. Write and ReadBytes advance the cached position, and Position seeks
 * the file. Every instance member except Dispose throws ObjectDisposedException after disposal.
 */
using System;
using System.IO;

internal class HddFileStream : IDisposable, IFrameStream, IDataStream
{
	private FileStream _fileStream;

	private long _position;

	private long _length;

	private bool _disposed;

	private const int DefaultBufferSize = 4096;

	public static IFrameStream OpenRead(string path, int bufferSize = DefaultBufferSize)
	{
		return new HddFileStream(false, path, 0L, false, bufferSize);
	}

	public static IDataStream OpenWrite(string path, long length, bool recoveryMode, int bufferSize)
	{
		return new HddFileStream(true, path, length, recoveryMode, bufferSize);
	}
	private readonly object _objLocker = new object();
	private HddFileStream(bool forWrite, string path, long length, bool recoveryMode, int bufferSize)
	{
		lock (_objLocker)
		{
			try
			{
				if (forWrite)
				{
					ArchiveTimer timer = new ArchiveTimer(1500);
					timer.RegisterPath("");
					string directoryName = Path.GetDirectoryName(path);
					if (!String.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
					{
						Directory.CreateDirectory(directoryName);
					}
					timer.UnregisterPath("Path.GetDirectoryName+Directory.CreateDirectory");
					timer.RegisterPath("");
					// CreateNew throws if the file already exists; recovery mode instead requires
					// an existing file.
					_fileStream = (recoveryMode ? new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.Read, bufferSize) : new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.Read, bufferSize));
					timer.UnregisterPath("new FileStream");
					timer.RegisterPath("");
					// The file is presized to the requested length while the cached position
					// starts at 0.
					_fileStream.SetLength(length);
					_position = 0L;
					_length = length;
					timer.UnregisterPath("_fileStream.SetLength");
				}
				else
				{
					// Reading shares ReadWrite so a writer can keep the file open; Length is
					// captured once here and not refreshed.
					_fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, bufferSize);
					_position = 0L;
					_length = _fileStream.Length;
				}
			}
			catch (Exception ex)
			{
				ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Не смогли открыть/создать поток по пути = {path}, длина в байтах = {length}, режим восстановление файла = {(recoveryMode ? "Yes" : "No")}");
				// A failed open for writing deletes the file only if this call created it,
				// then the original exception is rethrown.
				if (forWrite)
				{
					try
					{
						// If the FileStream constructor itself threw, _fileStream is still null,
						// so nothing is disposed or deleted.
						if (_fileStream != null)
						{
							_fileStream.Dispose();
							if (!recoveryMode)
							{
								File.Delete(path);
							}
						}
					}
					catch (Exception cleanupError)
					{
						ArchiveLogs.ErrorLogger.LogInfoException(cleanupError, $"Не смогли удалить неудачно созданный поток по пути {path}");
					}
				}
				throw;
			}
		}
	}

	public void Dispose()
	{
		ArchiveTimer timer = new ArchiveTimer(1500);
		timer.RegisterPath("");
		lock (_objLocker)
		{
			timer.UnregisterPath("ReadWriteStreamHdd.Dispose Waiting Lock _objLocker");
			// Repeated Dispose calls return here, and errors from closing the file are logged
			// rather than thrown.
			if (_disposed)
			{
				return;
			}
			_disposed = true;
			try
			{
				if (_fileStream != null)
				{
					timer.RegisterPath("");
					_fileStream.Dispose();
					_fileStream = null;
					timer.UnregisterPath("FileStream.Dispose();");
				}
			}
			catch (Exception ex)
			{
				ArchiveLogs.ErrorLogger.LogInfoException(ex, "Не смогли выполнить Dispose");
			}
		}
	}

	public long Position
	{
		get
		{
			lock (_objLocker)
			{
				ThrowIfDisposed();
				return _position;
			}
		}
		set
		{
			lock (_objLocker)
			{
				ThrowIfDisposed();
				// Seeks only when the cached value differs, which relies on Write and ReadBytes
				// keeping _position in step with the FileStream.
				if (_position != value)
				{
					_fileStream.Position = value;
					_position = value;
				}
			}
		}
	}

	public long Length
	{
		get
		{
			lock (_objLocker)
			{
				ThrowIfDisposed();
				return _length;
			}
		}
	}

	public void Write(byte[] buffer, int offset, int count)
	{
		lock (_objLocker)
		{
			ThrowIfDisposed();
			_fileStream.Write(buffer, offset, count);
			_position += count;
		}
	}

	public void SetLength(long length)
	{
		lock (_objLocker)
		{
			ThrowIfDisposed();
			// The cached position is left unchanged even if it now lies past the new length.
			_fileStream.SetLength(length);
			_length = length;
		}
	}

	public byte[] ReadBytes(int count)
	{
		lock (_objLocker)
		{
			ThrowIfDisposed();
			byte[] buffer = new byte[count];
			int read = _fileStream.Read(buffer, 0, count);
			// A short read, such as at end of file, throws instead of returning partial data.
			if (read != count)
			{
				throw new IOException($"Не смогли считать нужное количество байт, нужно считать байт = {count}, считали байт = {read}");
			}
			_position += count;
			return buffer;
		}
	}

	private void ThrowIfDisposed()
	{
		if (_disposed)
		{
			throw new ObjectDisposedException("ReadWriteStream");
		}
	}
}
