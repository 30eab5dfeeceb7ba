/*
 * Keeps one archive data file on disk along with two serialized copies of its header beside it,
 * <name>.hdr and <name>.copy.hdr; ArchiveRecord is a separate plain record of ids, offset, length,
 * checksum and dates. ArchiveFile opens its read and write streams lazily, each tracked by an open
 * flag, and places the writer at Header.FilePosition so that writes and Truncate continue from the
 * position the header records. Header reads try the .hdr file first and the copy second.
 * TryReadHeader can also rebuild both sidecar files from a header stored at byte 100 of the data
 * file. Truncate, ReadHeader and WriteHeader all lock _syncRoot.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Gardalor.Common;
using FirebirdSql.Data.FirebirdClient;
using MacroscopSDK;
using System.Xml.Serialization;
using System.Xml.XPath;
using Gardalor.Archiving;
using Gardalor.Localization;
using Gardalor.Archiving.Resources;
using System.ServiceProcess;
using System.Resources;

/// <summary>
/// Mutable record with public fields. Created defaults to DateBounds.MinDate and Modified to
/// DateBounds.MaxDate unless a constructor sets them.
/// </summary>
public class ArchiveRecord
{
	public Guid Id;
	public Guid ParentId;
	public Guid OwnerId;
	public Int64 Offset;
	public Guid Checksum;
	public Int64 Length;
	public Guid EntryId;

	/// <summary>
	/// Builds a new instance on every access, so a caller that changes the returned value does not
	/// affect later uses of Empty.
	/// </summary>
	public static ArchiveRecord Empty { get { return new ArchiveRecord(Guid.Empty, Guid.Empty, Guid.Empty, 0, DateBounds.MinDate, Guid.Empty, 0, DateBounds.MaxDate, Guid.Empty); } }

	public DateTime Created = DateBounds.MinDate;
	public DateTime Modified = DateBounds.MaxDate;

	public ArchiveRecord(Guid id, Guid parentId, Guid ownerId, Int64 offset, DateTime created, Guid checksum, Int64 length, DateTime modified, Guid entryId)
	{
		Id = id;
		ParentId = parentId;
		OwnerId = ownerId;
		Offset = offset;
		Created = created;
		Checksum = checksum;
		Length = length;
		Modified = modified;
		EntryId = entryId;
	}
	/// <summary>
	/// Copies all nine fields one by one; a field added to the class must also be added here.
	/// </summary>
	public ArchiveRecord(ArchiveRecord file)
	{
		Id = file.Id;
		ParentId = file.ParentId;
		OwnerId = file.OwnerId;
		Offset = file.Offset;
		Created = file.Created;
		Checksum = file.Checksum;
		Length = file.Length;
		Modified = file.Modified;
		EntryId = file.EntryId;
	}
	/// <summary>
	/// Assigns the same date defaults as the field initializers, so a record built this way has the
	/// widest date range.
	/// </summary>
	public ArchiveRecord()
	{
		Created = DateBounds.MinDate;
		Modified = DateBounds.MaxDate;
	}

	/// <summary>
	/// Changes only the content-related fields; Id, the parent and owner ids, Offset, Created and
	/// EntryId stay as they were.
	/// </summary>
	public void Update(Int64 length, DateTime modified, Guid checksum)
	{
		Length = length;
		Modified = modified;
		Checksum = checksum;
	}
}

public class ArchiveFile : ArchiveBase
{
	public String Directory { get { return _path; } }
	public override Int64 FilePosition { get { return base.FilePosition; } set { base.FilePosition = value; } }

	private String _path;
	/// <summary>
	/// When true, OpenForWrite preallocates the file to _allocatedLength.
	/// </summary>
	private bool _sequential;

	/// <summary>
	/// A small buffer for reads; the writer uses 512 * 1024 = 524288 bytes.
	/// </summary>
	private static Int32 ReadBufferSize = 512;
	private static FileOptions ReadOptions = FileOptions.SequentialScan;
	private static Int32 WriteBufferSize = 512 * 1024;
	private static FileOptions WriteOptions = FileOptions.SequentialScan;

	public ArchiveFile(Guid id, String name, String path, Int64 length, bool sequential) : base(id, name, length)
	{
		_path = path;
		_sequential = sequential;
	}

	/// <summary>
	/// Returns true with id, length and header filled in, or false after logging any exception.
	/// Exceptions from the inner 100-byte retry also end up in the outer catch.
	/// </summary>
	public static bool TryReadHeader(String fileName, out Guid id, out Int64? length, out ArchiveFileHeader header)
	{
		id = Guid.Empty;
		length = null;
		header = null;
		try
		{
			// Uses the sidecar files when either of them exists. If neither yields a header,
			// control falls through to parsing the data file itself.
			if (FileStore.Exists(String.Format("{0}.{1}", fileName, "hdr")) || FileStore.Exists(String.Format("{0}.{1}", fileName, "copy.hdr")))
			{
				FileInfo file = new FileInfo(fileName);
				length = file.Length;
				BinaryFormatter formatter = new BinaryFormatter();
				byte[] bytes = FileStore.ReadAllBytes(String.Format("{0}.{1}", fileName, "hdr"));
				// A null result from the primary .hdr means it could not be read, so the copy is
				// tried next.
				if ((bytes == null) && FileStore.Exists(String.Format("{0}.{1}", fileName, "copy.hdr")))
				{
					bytes = FileStore.ReadAllBytes(String.Format("{0}.{1}", fileName, "copy.hdr"));
				}
				if (bytes != null)
				{
					try
					{
						using (MemoryStream stream = new MemoryStream(bytes))
						{
							header = (ArchiveFileHeader)formatter.Deserialize(stream);
						}
					}
					catch (Exception)
					{
						// Retries deserialization with the first 100 bytes skipped. This matches
						// the data-file layout below, where the serialized header starts at offset
						// 100.
						if (bytes.Length > 100)
						{
							Byte[] bytesPart = new Byte[bytes.Length - 100];
							Array.Copy(bytes, 100, bytesPart, 0, bytesPart.Length);
							using (MemoryStream stream = new MemoryStream(bytesPart))
							{
								header = (ArchiveFileHeader)formatter.Deserialize(stream);
							}
						}
					}
					if (header != null)
					{
						id = header.FileId;
						return true;
					}
				}
			}

			// Fallback: reads the header from the data file and then writes it out to both sidecar
			// files, so later calls take the faster path above.
			using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				length = file.Length;
				file.Position = 0;
				// A Guid is 16 bytes, so this reads 32 bytes. Bytes 0–15 must equal
				// ArchiveBase.FileHeaderPrefix, and bytes 16–31 hold the file id.
				Byte[] bytes = new Byte[2 * Guid.Empty.ToByteArray().Length];
				if (file.Read(bytes, 0, 2 * Guid.Empty.ToByteArray().Length) != 2 * Guid.Empty.ToByteArray().Length || !Gardalor.Util.EqualityHelper.AreBytesEquals(bytes, 0, Guid.Empty.ToByteArray().Length, ArchiveBase.FileHeaderPrefix, 0, Guid.Empty.ToByteArray().Length))
				{
					return false;
				}
				Byte[] t = new Byte[Guid.Empty.ToByteArray().Length];
				Buffer.BlockCopy(bytes, Guid.Empty.ToByteArray().Length, t, 0, Guid.Empty.ToByteArray().Length);
				id = new Guid(t);
				// The serialized header begins at a fixed offset of 100 in the data file.
				file.Position = 100;
				BinaryFormatter formatter = new BinaryFormatter();
				header = (ArchiveFileHeader)formatter.Deserialize(file);
				formatter = new BinaryFormatter();
				MemoryStream stream = new MemoryStream();
				formatter.Serialize(stream, header);
				FileStore.WriteAllBytes(String.Format("{0}.{1}", fileName, "hdr"), stream.ToArray());
				FileStore.WriteAllBytes(String.Format("{0}.{1}", fileName, "copy.hdr"), stream.ToArray());
				return true;
			}
		}
		catch (Exception Ex)
		{
			Logger.LogException(Ex, "");
		}
		return false;
	}

	public override bool Exists()
	{
		return File.Exists(Path.Combine(Directory, FileName));
	}

	/// <summary>
	/// Opens the stream once and reuses it. _lastReadTick is refreshed on every successful call,
	/// including when the stream is already open.
	/// </summary>
	protected override bool OpenForRead()
	{
		try
		{
			if (!_isReadOpen)
			{
				if (File.Exists(Path.Combine(Directory, FileName)))
				{
					_readStream = new FileStream(Path.Combine(Directory, FileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite, ReadBufferSize, ReadOptions);
					if (_readStream == null)
					{
						Logger.LogError("Ошибка при открытии архивного файла для чтения.");
						return false;
					}
				}
				else
				{
					Logger.LogError("Ошибка при открытии архивного файла для чтения. (Архивный файл не существует.)");
					return false;
				}
				// Set only after the stream exists, so a failed open leaves the flag false and the
				// next call tries again.
				_isReadOpen = true;
			}
			_lastReadTick = System.Environment.TickCount;
			return true;
		}
		catch (IOException ioEx)
		{
			Logger.LogException(ioEx, "Ошибка ввода-вывода при открытии архивного файла для чтения. Файл будет закрыт.");
			CloseReader();
			return false;
		}
		catch (Exception Ex)
		{
			Logger.LogException(Ex, "Ошибка при открытии архивного файла для чтения.");
			return false;
		}
	}
	protected override bool CloseReader()
	{
		try
		{
			if (_isReadOpen)
			{
				// The flag is cleared before Dispose, so even if disposal throws the file counts
				// as closed.
				_isReadOpen = false;
				if (_readStream != null)
				{
					_readStream.Dispose();
					_readStream = null;
				}
			}
			return true;
		}
		catch (Exception Ex)
		{
			Logger.LogException(Ex, "Ошибка при закрытии архивного файла для чтения.");
			return false;
		}
	}

	/// <summary>
	/// Cuts the file at the current write position and discards everything after it. On a fresh
	/// open the writer sits at Header.FilePosition; for example, FilePosition 4096 with a
	/// 10000-byte file leaves 4096 bytes.
	/// </summary>
	public override bool Truncate()
	{
		lock (_syncRoot)
		{
			try
			{
				if (OpenForWrite())
				{
					if (_writeStream.Position >= 0)
					{
						_writeStream.SetLength(_writeStream.Position);
					}

					if (_writeStream != null)
					{
						// Keeps the header's position equal to the new end of the file, so the
						// next open resumes writing there.
						_writeStream.Position = _writeStream.Length;
						Header.FilePosition = _writeStream.Position;
					}
					return true;
				}
			}
			catch (Exception Ex)
			{
				Logger.LogException(Ex, "");
			}
			return false;
		}
	}
	/// <summary>
	/// Creates the directory when it is missing and opens the file with OpenOrCreate. It then seeks
	/// to Header.FilePosition before the first write.
	/// </summary>
	protected override bool OpenForWrite()
	{
		try
		{
			if (!_isWriteOpen)
			{
				if (!System.IO.Directory.Exists(Directory))
				{
					try
					{
						if (System.IO.Directory.CreateDirectory(Directory) == null)
						{
							Logger.LogError("Ошибка при открытии архивного файла для записи: не удалось создать директорию " + Directory);
							return false;
						}
					}
					catch (Exception)
					{
						Logger.LogError("Ошибка при открытии архивного файла для записи: не удалось создать директорию " + Directory);
						return false;
					}
				}
				_writeStream = new FileStream(Path.Combine(Directory, FileName), FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite, WriteBufferSize, WriteOptions);
				if (_writeStream == null)
				{
					Logger.LogError("Ошибка при открытии архивного файла для записи.");
					return false;
				}
				// Set before SetLength and the seek, so that if either throws, CloseWriter in the
				// catch still disposes the stream.
				_isWriteOpen = true;
				// Sequential files are sized to _allocatedLength up front. This can extend or
				// shrink the file on disk.
				if (_sequential)
				{
					if (_writeStream.Length != _allocatedLength)
					{
						_writeStream.SetLength(_allocatedLength);
					}
				}
				if (_writeStream.Position != Header.FilePosition)
				{
					_writeStream.Position = Header.FilePosition;
				}
				_isWriteOpen = true;
			}
			_lastWriteTick = System.Environment.TickCount;
			return true;
		}
		catch (IOException ioEx)
		{
			Logger.LogException(ioEx, "Ошибка ввода-вывода при открытии архивного файла для записи. Файл будет закрыт.");
			CloseWriter();
			return false;
		}
		catch (Exception Ex)
		{
			Logger.LogException(Ex, "Ошибка при открытии архивного файла для записи.");
			CloseWriter();
			return false;
		}
	}
	protected override bool CloseWriter()
	{
		try
		{
			if (_isWriteOpen)
			{
				_isWriteOpen = false;
				if (_writeStream != null)
				{
					_writeStream.Dispose();
					_writeStream = null;
				}
			}
			return true;
		}
		catch (Exception Ex)
		{
			Logger.LogException(Ex, "Ошибка при закрытии архивного файла для записи.");
			return false;
		}
	}
	/// <summary>
	/// Closes the streams first so that open handles do not block deletion. A failure in the first
	/// group stops the rest of that group, but the .db3 files are still attempted, and errors while
	/// deleting them are ignored without logging.
	/// </summary>
	public override void DeleteFiles()
	{
		Close();
		try
		{
			if (File.Exists(Path.Combine(_path, String.Format("{0}.{1}", FileName, "hdr"))))
			{
				File.Delete(Path.Combine(_path, String.Format("{0}.{1}", FileName, "hdr")));
			}
			if (File.Exists(Path.Combine(_path, String.Format("{0}.{1}", FileName, "copy.hdr"))))
			{
				File.Delete(Path.Combine(_path, String.Format("{0}.{1}", FileName, "copy.hdr")));
			}
			if (File.Exists(Path.Combine(_path, FileName)))
			{
				File.Delete(Path.Combine(_path, FileName));
			}
		}
		catch (Exception Ex)
		{
			Logger.LogException(Ex, "Ошибка при удалении архивного файла.");
		}
		try
		{
			if (File.Exists(Path.Combine(_path, String.Format("{0}.{1}", FileName, "db3"))))
			{
				File.Delete(Path.Combine(_path, String.Format("{0}.{1}", FileName, "db3")));
			}
			if (File.Exists(Path.Combine(_path, String.Format("{0}.{1}", FileName, "db3-journal"))))
			{
				File.Delete(Path.Combine(_path, String.Format("{0}.{1}", FileName, "db3-journal")));
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Unlike TryReadHeader, this has no fallback that skips 100 bytes and no recovery from the
	/// data file. It returns false when neither sidecar file can be read.
	/// </summary>
	public override bool ReadHeader()
	{
		lock (_syncRoot)
		{
			try
			{
				BinaryFormatter formatter = new BinaryFormatter();
				byte[] bytes = FileStore.ReadAllBytes(Path.Combine(Directory, String.Format("{0}.{1}", FileName, "hdr")));
				if (bytes == null)
				{
					// Errors reading the copy are logged here so that control reaches the null
					// check below instead of the outer catch.
					try
					{
						bytes = FileStore.ReadAllBytes(Path.Combine(Directory, String.Format("{0}.{1}", FileName, "copy.hdr")));
					}
					catch (IOException ioEx)
					{
						Logger.LogException(ioEx, "Ошибка ввода-вывода при чтении заголовка архивного файла. Файл будет закрыт.");
					}
					catch (Exception Ex)
					{
						Logger.LogException(Ex, "Ошибка при чтении заголовка архивного файла.");
					}
				}
				if (bytes != null)
				{
					MemoryStream stream = new MemoryStream(bytes);
					Header = (ArchiveFileHeader)formatter.Deserialize(stream);
					if (Header == null)
					{
						return false;
					}
					return true;
				}
			}
			catch (IOException ioEx)
			{
				Logger.LogException(ioEx, "Ошибка ввода-вывода при чтении заголовка архивного файла. Файл будет закрыт.");
			}
			catch (Exception Ex)
			{
				Logger.LogException(Ex, "Ошибка при чтении заголовка архивного файла.");
			}
			return false;
		}
	}
	/// <summary>
	/// Writes the same serialized bytes to .hdr and then to .copy.hdr.
	/// </summary>
	public override bool WriteHeader(bool onlyIfChanged)
	{
		lock (_syncRoot)
		{
			try
			{
				// Both change flags are cleared before serializing, so the stored header records
				// Changed as false. Every failure path sets them back to true so that a later
				// write tries again.
				_headerChanged = false;
				BinaryFormatter formatter = new BinaryFormatter();
				Header.Changed = false;
				MemoryStream stream = new MemoryStream();
				formatter.Serialize(stream, Header);
				if (!FileStore.WriteAllBytes(Path.Combine(Directory, String.Format("{0}.{1}", FileName, "hdr")), stream.ToArray()))
				{
					_headerChanged = true;
					Header.Changed = true;
					return false;
				}
				// If this second write fails, .hdr may already hold the new header while the copy
				// still holds the old one.
				if (!FileStore.WriteAllBytes(Path.Combine(Directory, String.Format("{0}.{1}", FileName, "copy.hdr")), stream.ToArray()))
				{
					_headerChanged = true;
					Header.Changed = true;
					return false;
				}
				return true;
			}
			catch (IOException ioEx)
			{
				Logger.LogException(ioEx, "Ошибка ввода-вывода при записи заголовка файла. Файл будет закрыт.");
				_headerChanged = true;
				Header.Changed = true;
			}
			catch (Exception Ex)
			{
				Logger.LogException(Ex, "Ошибка при записи заголовка архивного файла.");
				_headerChanged = true;
				Header.Changed = true;
			}
			return false;
		}
	}
}
