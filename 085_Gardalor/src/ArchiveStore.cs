/*
 * Stores archive data in a file named FileName under a directory and keeps its header in two side
 * files, "<name>.hdr" and "<name>.copy.hdr". TryReadHeader first reads the header from those side
 * files, and if that fails it parses the data file itself and then writes both side files. Read
 * and write streams open on demand through EnsureOpenForRead and EnsureOpenForWrite, with
 * IsClosing and IsPrefixWritten recording that each stream is open so the matching close method
 * disposes it once. SetLocked saves Header to both side files and HasPendingData reloads it from
 * them, both under WriteLock.
 */
using System;
using System.Linq;
using System.IO;

using Gardalor.Util;
using Gardalor.Archiving;

public class ArchiveStore : ArchiveFileBase
{
  /// <summary>
  /// Combined with FileName to give the data file path; the side files use the same directory.
  /// </summary>
  private string directory;
  /// <summary>
  /// When true, EnsureOpenForWrite resizes the file to DataSize on opening.
  /// </summary>
  private bool fixedSize;

  public string DirectoryPath
  {
    get { return directory; }
  }

  /// <summary>
  /// Passes straight through to the base; EnsureOpenForWrite uses it as the target length of a
  /// fixed-size file.
  /// </summary>
  public override long DataSize
  {
    set { base.DataSize = value; }
    get { return base.DataSize; }
  }

  public ArchiveStore(Guid fileId, string name, string directory,
    long length, bool fixedSize)
    : base(fileId, name, length)
  {
    this.directory = directory;
    this.fixedSize = fixedSize;
  }

  /// <summary>
  /// fileName is used as given, not combined with a directory; the side files are looked up as
  /// fileName plus ".hdr" and ".copy.hdr".
  /// </summary>
  public static bool TryReadHeader(string fileName, out Guid fileId, out Int64? filelength,
    out ArchiveFileHeader header)
  {
    // Outputs are reset first, so a failing path returns false with an empty id and a null header.
    // filelength may still have been set before a later step failed.
    fileId = Guid.Empty;
    filelength = null;
    header = null;
    try
    {
      if ((ArchiveFileHelper.FileExists(
        String.Format("{0}.{1}", fileName, "hdr")))
        || (ArchiveFileHelper.FileExists(
        String.Format("{0}.{1}", fileName, "copy.hdr"))))
      {
        // If the side files exist but the data file does not, FileInfo.Length throws; the outer
        // catch logs it and the method returns false.
        FileInfo fi = new FileInfo(fileName);
        filelength = fi.Length;
        byte[] hdrBuff = ArchiveFileHelper.ReadBytes(
          String.Format("{0}.{1}", fileName, "hdr"));
        // A null buffer from the primary ".hdr" makes the method fall back to ".copy.hdr".
        if ((hdrBuff == null)
          && (ArchiveFileHelper.FileExists(
          String.Format("{0}.{1}", fileName, "copy.hdr"))))
        {
          hdrBuff = ArchiveFileHelper.ReadBytes(
            String.Format("{0}.{1}", fileName, "copy.hdr"));
        }
        if (hdrBuff != null)
        {
          try
          {
            using (MemoryStream ms = new MemoryStream(hdrBuff))
            {
              header = BinarySerializer.Deserialize<ArchiveFileHeader>(ms);
            }
          }
          catch (Exception)
          {
            // When deserialization fails, it is retried on the bytes after the first 100, the same
            // offset at which the header sits inside the data file. A buffer of 100 bytes or fewer
            // leaves header null, and an exception from the retry reaches the outer catch.
            if (hdrBuff.Length > 100)
            {
              byte[] newHdr = new byte[hdrBuff.Length - 100];
              Array.Copy(hdrBuff, 100, newHdr, 0, newHdr.Length);
              using (MemoryStream ms = new MemoryStream(newHdr))
              {
                header = BinarySerializer.Deserialize<ArchiveFileHeader>(ms);
              }
            }
          }
          // If no header was recovered from the side files, control falls through to parsing the
          // data file.
          if (header != null)
          {
            fileId = header.FileId;
            return true;
          }
        }
      }
      // FileShare.ReadWrite lets this open succeed while a writer holds the file.
      using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read,
        FileShare.ReadWrite))
      {
        filelength = file.Length;
        file.Position = 0;
        byte[] buff = new byte[32];
        // A file shorter than the 32-byte prefix is rejected.
        if (file.Read(buff, 0, 32) != 32)
          return false;
        // Bytes 0–15 must match the archive type marker, and bytes 16–31 hold the file id.
        if (!EqualityHelper.AreBytesEquals(buff, 0, 16, ArchiveFileBase.FileTypeIdBytes, 0, 16))
          return false;
        byte[] btId = new byte[16];
        Buffer.BlockCopy(buff, 16, btId, 0, 16);
        fileId = new Guid(btId);
        // The header is read from offset 100, so bytes 32–99 are skipped.
        file.Position = 100;
        header = BinarySerializer.Deserialize<ArchiveFileHeader>(file);
        // The header is serialized again and written to both side files, so the next call takes
        // the side-file path; the results of WriteBytes are not checked.
        MemoryStream ms = new MemoryStream();
        BinarySerializer.Serialize(ms, header);
        ArchiveFileHelper.WriteBytes(String.Format("{0}.{1}", fileName, "hdr"), ms.ToArray());
        ArchiveFileHelper.WriteBytes(String.Format("{0}.{1}", fileName, "copy.hdr"), ms.ToArray());
        return true;
      }
    }
    catch (Exception e)
    {
      LoggerFactory.LogException(e, "");
    }
    return false;
  }

  /// <summary>
  /// Checks only that the data file exists on disk, not that any stream is open.
  /// </summary>
  public override bool IsOpen()
  {
    return System.IO.File.Exists(Path.Combine(DirectoryPath,
      FileName));
  }

  /// <summary>
  /// The stream is created only while IsClosing is false. Once it is open, IsClosing is set, so
  /// later calls reuse the stream and only refresh lastCloseTick. A missing file is logged and
  /// returns false.
  /// </summary>
  protected override bool EnsureOpenForRead()
  {
    try
    {
      if (!IsClosing)
      {
        if (File.Exists(Path.Combine(DirectoryPath,
          FileName)))
        {
          ReadStream = new FileStream(Path.Combine(DirectoryPath,
            FileName),
            FileMode.Open, FileAccess.Read, FileShare.ReadWrite, ArchiveStore.readBufferSize,
            ArchiveStore.readOptions);
          if (ReadStream == null)
          {
            LoggerFactory.LogError("Ошибка при открытии архивного файла для чтения.");
            return false;
          }
        }
        else
        {
          LoggerFactory.LogError("Ошибка при открытии архивного файла для чтения. (Архивный файл не существует.)");
          return false;
        }
        IsClosing = true;
      }
      // Updated on every successful call, including calls that reuse an open stream.
      lastCloseTick = Environment.TickCount;
      return true;
    }
    catch (IOException io)
    {
      LoggerFactory.LogException(io,
        "Ошибка ввода-вывода при открытии архивного файла для чтения. Файл будет закрыт.");
      // After an I/O error the stream is closed, so the next call opens it again from scratch.
      CloseReadStream();
      return false;
    }
    catch (Exception err)
    {
      LoggerFactory.LogException(err, "Ошибка при открытии архивного файла для чтения.");
      return false;
    }
  }

  /// <summary>
  /// The flag is cleared before disposing, so a second call does nothing. The method returns false
  /// only if disposal throws.
  /// </summary>
  protected override bool CloseReadStream()
  {
    try
    {
      if (IsClosing)
      {
        IsClosing = false;
        if (ReadStream != null)
        {
          ReadStream.Dispose();
          ReadStream = null;
        }
      }
      return true;
    }
    catch (Exception err)
    {
      LoggerFactory.LogException(err, "Ошибка при закрытии архивного файла для чтения.");
      return false;
    }
  }

  public override bool CanWrite()
  {
    // Holding WriteLock for the whole sequence keeps it from interleaving with SetLocked or
    // HasPendingData on the same instance.
    lock (WriteLock)
    {
      try
      {
        // Example: a fixed-size file with DataSize 1 MiB and Header.FilePosition 4096 is opened at
        // 1 MiB length with position 4096. It is then cut to 4096 bytes, and Header.FilePosition
        // stays 4096.
        if (EnsureOpenForWrite())
        {
          // Truncates the file at the current write position, dropping anything past it, then
          // moves to the end of the file and records that position in the header. With a fixed-size file
          // this shrinks it from FileLength back to the written part.
          if (WriteStream.Position >= 0)
            WriteStream.SetLength(WriteStream.Position);
          if (WriteStream != null)
          {
            WriteStream.Position = WriteStream.Length;
            Header.FilePosition = WriteStream.Position;
          }
          return true;
        }
      }
      catch (Exception e)
      {
        LoggerFactory.LogException(e, "");
      }
      return false;
    }
  }

  /// <summary>
  /// IsPrefixWritten marks the write stream as open: while it is set, calls skip opening and only
  /// refresh lastDisposeTick. Header must already be loaded, because its FilePosition decides where
  /// writing starts.
  /// </summary>
  protected override bool EnsureOpenForWrite()
  {
    try
    {
      if (!IsPrefixWritten)
      {
        // A missing directory is created. A failure to create it is logged and stops the open.
        if (!Directory.Exists(DirectoryPath))
        {
          try
          {
            if (Directory.CreateDirectory(DirectoryPath) == null)
            {
              LoggerFactory.LogError("Ошибка при открытии архивного файла для записи: не удалось создать директорию " + DirectoryPath);
              return false;
            }
          }
          catch (Exception)
          {
            LoggerFactory.LogError("Ошибка при открытии архивного файла для записи: не удалось создать директорию " + DirectoryPath);
            return false;
          }
        }
        // OpenOrCreate keeps existing content, and FileShare.ReadWrite lets the read stream from
        // EnsureOpenForRead stay open alongside this one.
        WriteStream = new FileStream(Path.Combine(DirectoryPath,
          FileName), FileMode.OpenOrCreate,
          FileAccess.Write, FileShare.ReadWrite, ArchiveStore.writeBufferSize,
          ArchiveStore.writeOptions);
        if (WriteStream == null)
        {
          LoggerFactory.LogError("Ошибка при открытии архивного файла для записи.");
          return false;
        }
        // Preallocates a fixed-size file to DataSize; an existing longer file is cut down to it.
        if (fixedSize && (WriteStream.Length != DataSize))
        {
          WriteStream.SetLength(DataSize);
        }
        // Positions the stream where the header says the written data ends, so new writes append
        // after it rather than at offset zero.
        if (WriteStream.Position != Header.FilePosition)
        {
          WriteStream.Position = Header.FilePosition;
        }
        IsPrefixWritten = true;
      }
      lastDisposeTick = Environment.TickCount;
      return true;
    }
    catch (IOException io)
    {
      LoggerFactory.LogException(io,
        "Ошибка ввода-вывода при открытии архивного файла для записи. Файл будет закрыт.");
      // The stream is closed on an I/O error, so a later call reopens it instead of reusing a
      // broken stream.
      CloseWriteStream();
      return false;
    }
    catch (Exception err)
    {
      LoggerFactory.LogException(err, "Ошибка при открытии архивного файла для записи.");
      return false;
    }
  }

  /// <summary>
  /// Mirrors CloseReadStream: the flag guards disposal, so repeated calls are harmless.
  /// </summary>
  protected override bool CloseWriteStream()
  {
    try
    {
      if (IsPrefixWritten)
      {
        IsPrefixWritten = false;
        if (WriteStream != null)
        {
          WriteStream.Dispose();
          WriteStream = null;
        }
      }
      return true;
    }
    catch (Exception err)
    {
      LoggerFactory.LogException(err, "Ошибка при закрытии архивного файла для записи.");
      return false;
    }
  }

  /// <summary>
  /// Deletes the side headers and the data file, and then the ".db3" and ".db3-journal" files. The
  /// two groups are in separate try blocks, so a failure in the first group, which stops that
  /// group's remaining deletions, does not prevent the second. Errors in the second group are
  /// discarded without logging.
  /// </summary>
  public override void Flush()
  {
    CloseSafely();
    try
    {
      if (File.Exists(Path.Combine(directory, string.Format("{0}.{1}", FileName, "hdr"))))
        File.Delete(Path.Combine(directory, string.Format("{0}.{1}", FileName, "hdr")));
      if (File.Exists(Path.Combine(directory, string.Format("{0}.{1}", FileName, "copy.hdr"))))
        File.Delete(Path.Combine(directory, string.Format("{0}.{1}", FileName, "copy.hdr")));
      if (File.Exists(Path.Combine(directory, FileName)))
        File.Delete(Path.Combine(directory, FileName));
    }
    catch (Exception e)
    {
      LoggerFactory.LogException(e, "Ошибка при удалении архивного файла.");
    }
    try
    {
      if (File.Exists(Path.Combine(directory, string.Format("{0}.{1}", FileName, "db3"))))
        File.Delete(Path.Combine(directory, string.Format("{0}.{1}", FileName, "db3")));
      if (File.Exists(Path.Combine(directory, string.Format("{0}.{1}", FileName, "db3-journal"))))
        File.Delete(Path.Combine(directory, string.Format("{0}.{1}", FileName, "db3-journal")));
    }
    catch (Exception)
    {
    }
  }

  /// <summary>
  /// Replaces Header with the one stored in ".hdr", or in ".copy.hdr" when the primary read yields
  /// null. If neither yields bytes, or reading throws, Header is left unchanged and the error is
  /// logged.
  /// </summary>
  public override bool HasPendingData()
  {
    lock (WriteLock)
    {
      try
      {
        byte[] buff = ArchiveFileHelper.ReadBytes(
          Path.Combine(DirectoryPath, string.Format("{0}.{1}",
          FileName, "hdr")));
        if (buff == null)
        {
          try
          {
            buff = ArchiveFileHelper.ReadBytes(
              Path.Combine(DirectoryPath, string.Format("{0}.{1}",
                FileName, "copy.hdr")));
          }
          catch (IOException io)
          {
            LoggerFactory.LogException(io,
              "Ошибка ввода-вывода при чтении заголовка архивного файла. Файл будет закрыт.");
          }
          catch (Exception err)
          {
            LoggerFactory.LogException(err, "Ошибка при чтении заголовка архивного файла.");
          }
        }

        if (buff != null)
        {
          MemoryStream ms = new MemoryStream(buff);
          Header = BinarySerializer.Deserialize<ArchiveFileHeader>(ms);
          if (Header == null)
            return false;
        }
      }
      catch (IOException io)
      {
        LoggerFactory.LogException(io,
          "Ошибка ввода-вывода при чтении заголовка архивного файла. Файл будет закрыт.");
      }
      catch (Exception err)
      {
        LoggerFactory.LogException(err, "Ошибка при чтении заголовка архивного файла.");
      }

      return false;
    }
  }

  /// <summary>
  /// The same serialized bytes go to ".hdr" first and then to ".copy.hdr". If the second write
  /// fails, the primary already holds the new header while the copy holds the previous one.
  /// IsHeaderValid is cleared on every call, whether or not the write succeeds.
  /// </summary>
  public override bool SetLocked(bool forceToDisk)
  {
    lock (WriteLock)
    {
      try
      {
        // Changed is cleared before writing and restored on every failure path, so a header that
        // was not saved is written again later.
        IsHeaderValid = false;
        Header.Changed = false;

        MemoryStream ms = new MemoryStream();
        BinarySerializer.Serialize(ms, Header);
        if (!ArchiveFileHelper.WriteBytes(Path.Combine(
          DirectoryPath, string.Format("{0}.{1}",
            FileName, "hdr")), ms.ToArray()))
        {
          Header.Changed = true;
          return false;
        }
        if (!ArchiveFileHelper.WriteBytes(Path.Combine(
          DirectoryPath, string.Format("{0}.{1}",
            FileName, "copy.hdr")), ms.ToArray()))
        {
          Header.Changed = true;
          return false;
        }

        return true;
      }
      catch (IOException io)
      {
        LoggerFactory.LogException(io,
          "Ошибка ввода-вывода при записи заголовка файла. Файл будет закрыт.");
        Header.Changed = true;
      }
      catch (Exception err)
      {
        LoggerFactory.LogException(err, "Ошибка при записи заголовка архивного файла.");
        Header.Changed = true;
      }

      return false;
    }
  }

  static int readBufferSize = 512; // для открытия на чтение
  /// <summary>
  /// Both streams are opened with the SequentialScan hint.
  /// </summary>
  static FileOptions readOptions = FileOptions.SequentialScan;

  /// <summary>
  /// 512 * 1024 = 524,288 bytes, a thousand times the read buffer.
  /// </summary>
  static int writeBufferSize = 512 * 1024; // для открытия на запись
  static FileOptions writeOptions = FileOptions.SequentialScan;
}
