/*
 * Describes archive files and implements the shared read and write path over one archive file.
 * ArchiveFileDescriptor holds a drive configuration and the position, size, capacity and read-only
 * values for one file. ArchiveFileBase leaves opening and closing of its ReadStream and
 * WriteStream to subclasses. Under separate ReadLock and WriteLock it reads frames and frame
 * headers at given offsets, appends frames at Header.FilePosition, writes raw bytes and the file
 * prefix, and checks the 16-byte signature. Idle-close methods compare Environment.TickCount with
 * the last-write and last-flush ticks to decide when to close either side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Gardalor.NewArchive;
using Gardalor.Archiving;

#region ArchiveFileDescriptor

/// <summary>
/// The constructor fills StartPosition, MaxArchiveSize, IsReadOnly and ArchiveType. FileSize,
/// FilePath, ArchiveOffset and Capacity keep their defaults (0, empty, 0, 256 MiB) until assigned.
/// </summary>
public class ArchiveFileDescriptor
{
    public Gardalor.Archiving.ArchiveLogicDriveConfig DriveConfig;

    private long _ArchivePos;
    private long _ArchiveBeginPos;
    private long _ArchiveMaxSpace;

    private readonly bool _isSpecial;
    private readonly Gardalor.NewArchive.ArchiveTypes _archiveType;

    public long ArchiveOffset;

    public long StartPosition
    {
        get { return _ArchivePos; }
        set { _ArchivePos = value; }
    }
    /// <summary>
    /// FileSize is backed by _ArchiveBeginPos, which the constructor never sets, so
    /// GetRemainingSize starts from 0 until FileSize is assigned.
    /// </summary>
    public long FileSize
    {
        get { return _ArchiveBeginPos; }
        set { _ArchiveBeginPos = value; }
    }

    private string _filePath = string.Empty;
    public string FilePath
    {
        get { return _filePath; }
        set
        {
            _filePath = value;
        }
    }

    /// <summary>
    /// With no FilePath, the whole FileSize counts as remaining. Otherwise the value that
    /// ArchiveUtils._KGQFDM9VPFzbwesp7gCTUWx7wzg returns for the path (called with true) is
    /// subtracted: FileSize 1000 and a returned 300 give 700. Nothing clamps a negative result.
    /// </summary>
    public long GetRemainingSize()
    {
        if (String.IsNullOrEmpty(FilePath))
            return FileSize;
        else
        {
            return FileSize -
                ArchiveUtils._KGQFDM9VPFzbwesp7gCTUWx7wzg(FilePath, true);
        }
    }

    /// <summary>
    /// 268435456 bytes is 256 * 1024 * 1024, that is 256 MiB.
    /// </summary>
    private long _capacity = 268435456;
    public long Capacity
    {
        get
        {
            return _capacity;
        }
        set
        {
            _capacity = value;
        }
    }

    /// <summary>
    /// Reports the isOffset constructor argument; the backing field is readonly, so the value
    /// cannot change after construction.
    /// </summary>
    public bool IsReadOnly { get { return _isSpecial; } }

    public Gardalor.NewArchive.ArchiveTypes ArchiveType { get { return _archiveType; } }

    public ArchiveFileDescriptor(Gardalor.Archiving.ArchiveLogicDriveConfig configuration, long actual, long size, bool isOffset, Gardalor.NewArchive.ArchiveTypes archiveType)
    {
        DriveConfig = configuration;
        _ArchivePos = actual;
        _ArchiveMaxSpace = size;
        _isSpecial = isOffset;
        _archiveType = archiveType;
    }

    public long MaxArchiveSize { get { return _ArchiveMaxSpace; } set { _ArchiveMaxSpace = value; } }
}

#endregion ArchiveFileDescriptor

#region Archive
/// <summary>
/// Each I/O method below first calls the matching subclass Open method and gives up with null or
/// false when it returns false. Reads go through ReadStream under ReadLock and writes through
/// WriteStream under WriteLock.
/// </summary>
public abstract class ArchiveFileBase
{
    /// <summary>
    ///  Размер одного блока в архиве: 1 Mb.
    /// </summary>
    public const long DefaultChunkSize = 1024L * 1024;

    /// <summary>
    /// Резерв для записи обрезанных кадров.
    /// </summary>
    public const long RetryLimit = 100L;

    public const long MinPosition = 0L;

    /// <summary>
    /// Header.FilePosition is the append cursor. WriteFrame writes at it and advances it, and
    /// HasRoomFor measures free space from it. WriteFileHeader returns the stream to it, as does
    /// WriteRawData after a non-I/O failure.
    /// </summary>
    public Gardalor.Archiving.ArchiveFileHeader Header;

    /// <summary>
    /// Время (Environment.TickCount) последнего сохранения данных в кеше ЖД.
    /// </summary>
    protected volatile Int32 LastFlushTick;

    /// <summary>
    /// Период с момента последнего сохранения данных кеше ЖД.
    /// </summary>
    protected const Int32 FlushIntervalMs = 1000 * 60 * 1;

    /// <summary>
    /// Время (Environment.TickCount) последнего использования архива для записи.
    /// </summary>
    protected volatile Int32 LastWriteTick;

    /// <summary>
    /// Период с момента последнего использования архива для записи.
    /// </summary>
    protected const Int32 WriteIdleTimeoutMs = 1000 * 60 * 2;

    protected Guid FileId;

    /// <summary>
    /// Признак необходимости сохранения данных в файл.
    /// </summary>
    public volatile bool IsDirty;

    protected string FilePath;

    protected Stream ReadStream;
    protected Stream WriteStream;

    protected long CapacityLimit;

    protected volatile bool IsOpen;

    protected bool IsHeaderVerified;

    /// <summary>
    /// Признак того что файл является корректным архивным файлом.
    /// </summary>
    [NonSerialized]
    public volatile bool IsHeaderValidated;

    #region абстрактные методы.

    protected abstract bool OpenForRead();
    protected abstract bool CloseReadFile();
    protected abstract bool OpenForWrite();
    protected abstract bool CloseWriteFile();

    public abstract bool CanRead();

    public abstract bool CanWrite();
    public abstract bool TrySetWriteMode(bool writeMode);

    public abstract bool HasCapacity();

    public abstract void Close();

    #endregion абстрактные методы.

    public Guid Id { get { return FileId; } }
    public virtual long Capacity
    {
        get
        {
            return CapacityLimit;
        }
        set
        {
            CapacityLimit = value;
        }
    }

    /// <summary>
    /// Reads and writes take different locks, so a read and a write on the same file can proceed at
    /// the same time on their own streams.
    /// </summary>
    protected object ReadLock = new object();

    /// <summary>
    /// Список объектов, которые используют данный архив (FragmentWriter или FragmentReader).
    /// </summary>
    protected List<Guid> UserIds = new List<Guid>(4);

    protected object WriteLock = new object();


    public ArchiveFileBase(System.Guid id, string path, long fileSize)
    {
        FileId = id;
        FilePath = path;
        CapacityLimit = fileSize;
    }

    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens. ParseId accepts that form as well as the
    /// other standard Guid formats, and throws on text it cannot parse.
    /// </summary>
    public static string FormatId(Guid id)
    {
        return id.ToString("N");
    }

    public static Guid ParseId(string text)
    {
        return new Guid(text);
    }

    /// <summary>
    /// Free space is CapacityLimit minus Header.FilePosition and must be strictly greater than
    /// size. With a limit of 1000 and a position of 900, size 99 fits but 100 does not.
    /// </summary>
    public bool HasRoomFor(int size)
    {
        if (this.CapacityLimit
            - this.Header.FilePosition > size)
            return true;
        return false;
    }

    /// <summary>
    /// Seeks only when the stream is elsewhere, then hands ReadStream to
    /// ArchiveFrame2._YmT55HfXnHrQj14lbcVXYHxfdFD. A result above zero returns the frame; zero or
    /// less returns null. Errors are logged and turned into null, and only an IOException also
    /// closes the read side.
    /// </summary>
    public ArchiveFrame2 ReadFrame(long offset)
    {
        lock (this.ReadLock)
        {
            ArchiveFrame2 t = new ArchiveFrame2();
            try
            {
                if (!OpenForRead())
                {
                    ArchiveLog._vnxkm3hJZxcclSdBI7zDwBQfRlO("Ошибка при открытии архивного файла для чтения.");
                    return null;
                }
                if (this.ReadStream.Position != offset)
                {
                    this.ReadStream.Position = offset;
                }

                if (t._YmT55HfXnHrQj14lbcVXYHxfdFD(ReadStream) > 0)
                    return t;
                return null;
            }
            catch (IOException exc)
            {
                ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "Ошибка ввода-вывода при чтении архивных данных из файла. Файл будет закрыт.");
                CloseReadFile();
                return null;
            }
            catch (Exception exc)
            {
                ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "Ошибка при чтении архивных данных из архивного файла.");
                return null;
            }
        }
    }

    public _tRtAKsBate8mbFQYToahEnzAlRV ReadFrameHeader(long offset)
    {
        lock (this.ReadLock)
        {
            try
            {
                if (!OpenForRead())
                {
                    ArchiveLog._vnxkm3hJZxcclSdBI7zDwBQfRlO("Ошибка при открытии архивного файла для чтения.");
                    return null;
                }

                // The buffer length comes from
                // _tRtAKsBate8mbFQYToahEnzAlRV._8F96gc3bUJD9PKLbl6ithpIrkfj. A single Read must
                // fill it completely; a short read returns null without a log entry.
                byte[] buf = new byte[_tRtAKsBate8mbFQYToahEnzAlRV._8F96gc3bUJD9PKLbl6ithpIrkfj];
                if (this.ReadStream.Position != offset)
                {
                    this.ReadStream.Position = offset;
                }
                if (this.ReadStream.Read(buf, 0, buf.Length) == buf.Length)
                {
                    var t = new _tRtAKsBate8mbFQYToahEnzAlRV();
                    // The header is rejected with a log entry when
                    // ArchiveUtils._o0xt1VPFJqca5WXtCqBE7x88car returns true for the raw bytes, or
                    // when parsing from index 0 returns false.
                    if (ArchiveUtils._o0xt1VPFJqca5WXtCqBE7x88car(buf) ||
                        !t._oLR01MuHkHgiZy0JSUvBiKGwfof(buf, 0))
                    {
                        ArchiveLog._vnxkm3hJZxcclSdBI7zDwBQfRlO("Не смог прочитать с диска поврежденный заголовок кадра.");
                        return null;
                    }
                    else
                        return t;
                }
                return null;
            }
            catch (IOException exc)
            {
                ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "Ошибка ввода-вывода при чтении архивного заголовка из файла. Файл будет закрыт.");
                CloseReadFile();
                return null;
            }
            catch (Exception exc)
            {
                ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "");
                return null;
            }
        }
    }

    /// <summary>
    /// Записывает данные в архив. После чего архив перезаписывает заголовок (т.к. его позиция на диске могла измениться в процессе записи).
    /// </summary>
    /// <param name="source">Кадр для записи.</param>
    /// <returns>Индекс в архиве на котором был записан кадр.</returns>
    public Gardalor.Archiving.ArchivePos WriteFrame(ArchiveFrame2 source)
    {
        lock (this.WriteLock)
        {
            int size = 0;

            // The returned position is captured before writing, so it marks where this frame
            // begins. A FilePosition of 4096 yields an ArchivePos for 4096 even though the cursor
            // then moves past the frame.
            Gardalor.Archiving.ArchivePos t = new Gardalor.Archiving.ArchivePos(this.FileId,
                this.Header.FilePosition);

            long pos = this.Header.FilePosition;
            try
            {
                if (!this.OpenForWrite())
                    return null;

                // Seeking to the cursor is required because WriteRawData and WriteFileHeader may
                // leave the stream elsewhere.
                if (this.WriteStream.Position != this.Header.FilePosition)
                {
                    this.WriteStream.Position = this.Header.FilePosition;
                }
                size = source._QlFlTO4EIjqdIqyCtebjxqma8ry(this.WriteStream);

                DateTime dt = source.frame.TimeStamp;
            }
            catch (IOException exc)
            {
                ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "Ошибка ввода-вывода при записи архивного заголовка из файла. Файл будет закрыт.");
                CloseWriteFile();
                return null;
            }
            catch (Exception exc)
            {
                ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "Ошибка при записи архивных данных в архивный файл.");
                size = 0;
                // A non-I/O failure rewinds the stream to the starting position. The finally block
                // then leaves Header.FilePosition unchanged, so the next frame is written over the
                // partial one.
                this.WriteStream.Position = pos;
            }
            finally
            {
                // The cursor is copied from the stream after every attempt, including the
                // IOException path, as long as WriteStream is non-null.
                if (this.WriteStream != null)
                {
                    this.Header.FilePosition = this.WriteStream.Position;
                }
            }

            // Only a positive byte count from the frame's write counts as success; a zero-size
            // write returns null even with no exception.
            if (size > 0)
                return t;
            return null;
        }
    }

    /// <summary>
    /// Устанавливает сырые данные на заданное смещение.
    /// </summary>
    public bool WriteRawData(long offset, byte[] raw_data)
    {
        lock (this.WriteLock)
        {
            try
            {
                if (!this.OpenForWrite())
                    return false;

                this.WriteStream.Position = offset;

                this.WriteStream.Write(raw_data, 0, raw_data.Length);

                return true;
            }
            catch (IOException exc)
            {
                ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "Ошибка ввода-вывода при записи сырых архивных данных из файла. Файл будет закрыт.");
                CloseWriteFile();
                return false;
            }
            catch (Exception exc)
            {
                ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "Ошибка при записи сырых данных в архивный файл.");
                this.WriteStream.Position = this.Header.FilePosition;
            }
        }

        return false;
    }

    /// <summary>
    /// Записывает префикс архивного файла.
    /// </summary>
    public bool WriteFileHeader()
    {
        lock (this.WriteLock)
        {
            try
            {
                // Cleared before anything is written, so a later ValidateHeader rereads the
                // signature instead of trusting an earlier cached result.
                this.IsHeaderValidated = false;
                if (!this.OpenForWrite())
                    return false;
                this.WriteStream.Position = 0;
                // Запись префикса.
                this.WriteStream.Write(
                    ArchiveFileBase.FileSignatureBytes, 0,
                    ArchiveFileBase.FileSignatureBytes.Length);

                // Запись системного блока.
                this.WriteStream.Write(
                    this.FileId.ToByteArray(),
                    0, this.FileId.ToByteArray().Length);

                // The prefix starts at offset 0 and is 41 bytes long: a 16-byte signature, a
                // 16-byte FileId, this single 0x01 byte, and an 8-byte DateTime.ToBinary value of
                // the current UTC time.
                byte[] raw_data = new byte[1] { 0x01 };

                this.WriteStream.Write(raw_data, 0, raw_data.Length);

                DateTime dt = DateTime.UtcNow;
                byte[] dt_buf = BitConverter.GetBytes(dt.ToBinary());
                this.WriteStream.Write(dt_buf, 0, dt_buf.Length);
                return true;
            }
            catch (IOException exc)
            {
                ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "Ошибка ввода-вывода при записи префикса архивного файла. Файл будет закрыт.");
                CloseWriteFile();
                return false;
            }
            catch (Exception exc)
            {
                ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "Ошибка при записи начала заголовка архивного файла.");
                return false;
            }
            finally
            {
                // Puts the stream back at Header.FilePosition on every path, so the prefix rewrite
                // never shifts where the next appended frame lands.
                if (this.WriteStream != null && this.WriteStream.CanSeek)
                    this.WriteStream.Position = this.Header.FilePosition;
            }
        }
    }

    /// <summary>
    /// A true result is cached in IsHeaderValidated and returned without any I/O afterwards. Only
    /// the first 16 bytes are checked, through ArchiveUtils._fbJ0xM3G3mk0LEOguLrC8LWeCMM against
    /// FileSignatureBytes; a short read gives false without a log entry.
    /// </summary>
    public bool ValidateHeader()
    {
        lock (this.ReadLock)
        {
            try
            {
                if (this.IsHeaderValidated)
                    return true;

                if (!OpenForRead())
                {
                    ArchiveLog._vnxkm3hJZxcclSdBI7zDwBQfRlO("Ошибка при открытии архивного файла для чтения.");
                    return false;
                }
                else
                {
                    this.ReadStream.Position = 0;
                    byte[] buf = new byte[16];
                    if (this.ReadStream.Read(buf, 0, 16) != 16 ||
                        !ArchiveUtils._fbJ0xM3G3mk0LEOguLrC8LWeCMM(buf, ArchiveFileBase.FileSignatureBytes))
                        return false;
                }
                this.IsHeaderValidated = true;
                return true;
            }
            catch (IOException exc)
            {
                ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "Ошибка ввода-вывода при проверке корректности заголовка файла. Файл будет закрыт.");
                CloseReadFile();
                return false;
            }
            catch (Exception exc)
            {
                ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "Ошибка при проверке на корректность заголовка архивного файла.");
                return false;
            }
        }
    }

    /// <summary>
    /// Closes the write side first, then the read side, each under its own lock. An exception from
    /// the write step skips the read step and is only logged.
    /// </summary>
    protected void ForceClose()
    {
        try
        {
            this.CloseIfWriteIdle(true);
            this.CloseIfReadIdle(true);
        }
        catch (Exception exc)
        {
            ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "Ошибка при закрытии архивного файла.");
        }
    }

    /// <summary>
    /// Сбрасывает данные из системного кэша ОС в кэш контроллера диска.
    /// Эта операция может привести к увеличению коэффициента износа аппаратурной части ЖД,
    /// поэтому не слишком часто её нужно выполнять.
    /// </summary>
    public void CloseIfWriteIdle(bool force_flush)
    {
        lock (this.WriteLock)
        {
            // Without force_flush, returns while fewer than WriteIdleTimeoutMs (120000 ms) have
            // passed since LastWriteTick. Otherwise it closes when forced, or when
            // ArchiveUtils._BaLIueDlgK6N0j8T9RGA8iUAXZT returns true for LastWriteTick and the
            // timeout. Exceptions reach the caller.
            if (!force_flush && System.Environment.TickCount - this.LastWriteTick < WriteIdleTimeoutMs)
                return;
            else
            {
                if (force_flush ||
                    ArchiveUtils._BaLIueDlgK6N0j8T9RGA8iUAXZT(this.LastWriteTick, WriteIdleTimeoutMs))
                {
                    CloseWriteFile();
                }
            }
        }
    }

    /// <summary>
    /// Mirrors CloseIfWriteIdle for the read side, using LastFlushTick and FlushIntervalMs (60000
    /// ms). Unlike the write variant, it logs and swallows any exception.
    /// </summary>
    public void CloseIfReadIdle(bool force_flush)
    {
        lock (this.ReadLock)
        {
            try
            {
                if (!force_flush &&
                    System.Environment.TickCount - this.LastFlushTick < FlushIntervalMs)
                    return;
                else
                {
                    if (force_flush ||
                        ArchiveUtils._BaLIueDlgK6N0j8T9RGA8iUAXZT(this.LastFlushTick, FlushIntervalMs))
                    {
                        CloseReadFile();
                    }
                }
            }
            catch (Exception exc)
            {
                ArchiveLog._VUiQu1izIaH5kfouG3MoOiO7LBH(exc, "");
            }
        }
    }

    protected static Guid FileSignature = new Guid("DA653E75-AF7E-46db-AE71-40F988FE58A6");
    /// <summary>
    /// These 16 bytes are written at offset 0 by WriteFileHeader and compared by ValidateHeader.
    /// </summary>
    public static byte[] FileSignatureBytes = (new Guid("DA653E75-AF7E-46db-AE71-40F988FE58A6")).ToByteArray();
}
#endregion Archive
