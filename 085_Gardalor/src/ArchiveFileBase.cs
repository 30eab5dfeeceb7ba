using System;
using System.IO;
using System.Collections.Generic;

using Gardalor.NewArchive;
using CommonTools;
using Common;
using Gardalor.Util;
using Gardalor.Archiving;

public class ArchiveFileOptions
{
	public ArchiveLogicDriveConfig Config;

	/// <summary>
	/// Доступное свободное место на диске. В байтах.
	/// </summary>
	public long StartPosition
	{
		get { return startPosition; }
		set { this.startPosition = value; }
	}

	private long startPosition;

	/// <summary>
	/// Общий объем диска. В байтах.
	/// </summary>
	public long SizeLimit
	{
		get { return sizeLimit; }
		set { this.sizeLimit = value; }
	}

	private long sizeLimit;

	/// <summary>
	/// Директория, для которой вычислены доступное место и общий объем.
	/// В том случае, если параметр не установлен, то объем архива считается равным SizeLimit,
	/// если установлен, то SizeLimit минус размер данной директории (текущего архива)
	/// </summary>
	public string Directory
	{
		get { return directory; }
		set { this.directory = value; }
	}
	private string directory = string.Empty;

	/// <summary>The bytes the logic drive keeps reserved beyond its start offset and size limit: none is set.</summary>
	public long GetReservedSize()
	{
		return 0;
	}

	public long GetArchiveCapacity()
	{
		// Without a directory the whole SizeLimit counts as capacity; with one, the size of that
		// directory is subtracted, so the result can be negative if the directory is larger than
		// the limit.
		if (String.IsNullOrEmpty(Directory))
			return this.SizeLimit;
		else
			return this.SizeLimit - DirectoryHelper.GetDirectorySize(Directory, true);
	}

	
	/// <summary>
	/// Размер архивных файлов, создаваемых данным драйвером.
	/// В байтах.
	/// </summary>
	public long DataSize
	{
		get { return dataSize; }
		set { this.dataSize = value; }
	}
	/// <summary>
	/// Default data file size is 256 MiB, which is 268435456 bytes.
	/// </summary>
	private long dataSize = 256L * 1024 * 1024;

	/// <summary>
	/// Лимит размера архива, который устанавливается
	/// блоком управления на основе кол-ва свободного места на HDD и размера, занимаемого архивом.
	/// В байтах
	/// </summary>
	public long MaxArchiveSize
	{
		get { return maxArchiveSize; }
		set { this.maxArchiveSize = value; }
	}

	private long maxArchiveSize;
	public long UsedSize;

	private readonly bool isReadOnly;
	public bool IsReadOnly
	{
		get
		{
			return isReadOnly;
		}
	}

	private readonly ArchiveTypes archiveType;
	public ArchiveTypes ArchiveType
	{
		get
		{
			return archiveType;
		}
	}

	public ArchiveFileOptions(ArchiveLogicDriveConfig config, long startPosition, long maxArchiveSize, bool isReadOnly, ArchiveTypes archiveType)
	{
		this.Config = config;
		this.startPosition = startPosition;
		this.maxArchiveSize = maxArchiveSize;
		this.isReadOnly = isReadOnly;
		this.archiveType = archiveType;
	}
}

/// <summary>
/// Базовый абстрактный класс ссылка на архивный файл, находящийся в определенном месте в определенном диске.
/// Каждый драйвер реализует подкласс.
/// </summary>
public abstract class ArchiveFileBase
{
	#region Публичные свойства

	/// <summary>
	/// Идентификатор архивного файла.
	/// </summary>
	public Guid Id { get { return archiveId; } }

	/// <summary>
	/// Размер архивного файла в байтах.
	/// </summary>
	public virtual long DataSize {
		get { return dataSize; }
		set { this.dataSize = value; }
	}
	#endregion

	#region Константы

	/// <summary>
	/// Минимально допустимый размер архива
	/// </summary>
	public const long OneMegabyte = 1 * 1024 * 1024;

	/// <summary>
	/// Размер блока чтения/записи с/на диск. В процентах от DataSize.
	/// </summary>
	public const long PercentThreshold = 100;

	/// <summary>
	/// Тип доступа не был указан
	/// </summary>
	public const long ZeroOffset = 0;
	#endregion

	#region Защищенные свойства

	/// <summary>
	/// Заголовок архива.
	/// </summary>
	public ArchiveFileHeader Header;

	/// <summary>
	///  Время последнего открытия файла для элементарного чтения. В миллисекундах.
	/// </summary>
	protected volatile int lastCloseTick;

	/// <summary>
	/// Время, через которое файл закрывается, если последнее открытие файла было не далее CloseIntervalMs миллисекунд назад.
	/// </summary>
	protected const int CloseIntervalMs = 60 * 1000;

	/// <summary>
	/// Время последнего открытия файла на запись. В миллисекундах.
	/// </summary>
	protected volatile int lastDisposeTick;

	/// <summary>
	/// Время, через которое файл закрывается, если последнее открытие файла на запись было не далее DisposeIntervalMs миллисекунд назад.
	/// </summary>
	protected const int DisposeIntervalMs = 2 * 60 * 1000;

	/// <summary>
	/// Идентификатор архивного файла.
	/// </summary>
	protected Guid archiveId;

	/// <summary>
	/// Признак того, целостность архива проверялась при открытии ссылки на него.
	/// </summary>
	public volatile bool IsLocked;

	#endregion

	#region Защищенные поля

	/// <summary>
	/// Полный путь к файлу.
	/// </summary>
	protected string FileName;

	/// <summary>
	/// Открытый файл на чтение.
	/// </summary>
	protected Stream ReadStream;

	/// <summary>
	/// Открытый файл на запись.
	/// </summary>
	protected Stream WriteStream;

	/// <summary>
	/// Размер архивного файла в байтах.
	/// </summary>
	protected long dataSize;

	/// <summary>
	/// Признак поломки ссылки на файл.
	/// Если ссылка сломана, то файл выгружается и более не доступен для операций ввода-вывода.
	/// </summary>
	protected volatile bool IsClosing;

	/// <summary>
	/// Признак того, что информация в этом архиве перезаписывается.
	/// </summary>
	protected bool IsPrefixWritten;

	/// <summary>
	/// Признак того, что заголовок архивного файла проверен.
	/// </summary>
	[NonSerialized]
	public volatile bool IsHeaderValid;

	#endregion

	#region Открытие илм закрытие файла ссылки

	/// <summary>
	/// Открытие ссылки на файл для чтения.
	/// </summary>
	/// <returns>true, если открытие прошло успешно, false в противном случае.</returns>
	protected abstract bool EnsureOpenForRead();

	/// <summary>
	/// Закрытие ссылки на файл.
	/// После выполнения операции создание экземпляра файла по ссылке запрещается.
	/// </summary>
	/// <returns>true, если закрытие прошло успешно, false в противном случае</returns>
	protected abstract bool CloseReadStream();

	/// <summary>
	/// Открытие файла ссылки на запись.
	/// </summary>
	/// <returns>true, если открытие прошло успешно, false в противном случае.</returns>
	protected abstract bool EnsureOpenForWrite();

	/// <summary>
	/// Закрытие файла ссылки на запись.
	/// </summary>
	/// <returns>true, если закрытие прошло успешно, false в противном случае.</returns>
	protected abstract bool CloseWriteStream();

	#endregion

	#region Открытие/закрытие файла ссылки после длительного бездействия

	/// <summary>
	/// Метод заставляет архивный файл убедиться в том, что он открыт. Если файл был закрыт по таймауту,
	/// метод заставляет его открыться снова.
	/// </summary>
	/// <returns>true, если в результате работы файл открыт, false в противном случае.</returns>
	public abstract bool IsOpen();

	/// <summary>
	/// Метод проверяет архивный файл на корректность.
	/// </summary>
	/// <returns>true, если архив корректен, false в противном случае.</returns>
	public abstract bool CanWrite();

	#endregion

	#region Запись в файл значений заголовка

	public abstract bool SetLocked(bool locked);

	public abstract bool HasPendingData();

	public abstract void Flush();
	#endregion

	/// <summary>
	/// Синхронизация доступа к файлу
	/// </summary>
	protected object ReadLock = new object();

	/// <summary>
	/// Идентификаторы архивов в папке Prepare, запись в которые в настоящий момент ведётся в рамках транзакции.
	/// </summary>
	protected List<Guid> PendingIds = new List<Guid>(4);

	/// <summary>
	/// Объект для синхронизации операций записи.
	/// </summary>
	protected object WriteLock = new object();

	/// <summary>
	/// The same value as FileTypeIdBytes; both identify the file type in the prefix and must stay
	/// identical.
	/// </summary>
	static protected Guid FileTypeId = new Guid("DA653E75-AF7E-46db-AE71-40F988FE58A6");
	public static byte[] FileTypeIdBytes = new Guid("DA653E75-AF7E-46db-AE71-40F988FE58A6").ToByteArray();

	/// <summary>
	/// Конструктор. Единоразово вызывается в конструкторах производных классов.
	/// </summary>
	/// <param name="id">Идентификатор архива.</param>
	/// <param name="path">Путь к архиву.</param>
	/// <param name="size">Размера архивного файла.</param>
	public ArchiveFileBase(Guid id, string path, long size)
	{
		this.archiveId = id;
		this.FileName = path;
		this.dataSize = size;
	}


	/// <summary>
	/// Конвертирует идентификатор архива Guid в строку
	/// </summary>
	/// <param name="id">Идентификатор архива</param>
	public static string GuidToString(Guid id)
	{
		// Format "N" gives 32 hex digits without hyphens or braces, and the Guid constructor in
		// ParseGuid accepts it back.
		return id.ToString("N");
	}

	/// <summary>
	/// Конвертирует строку в идентификатор архива Guid
	/// </summary>
	/// <param name="value">Строка с идентификатором архива</param>
	public static Guid ParseGuid(string value)
	{
		return new Guid(value);
	}

	public bool HasBytesAvailable(int count)
	{
		//есть еще несколько байт до конца архивного файла
		if (this.dataSize - this.Header.FilePosition > count)
			return true;
		else
			return false;
	}

	#region Операции над архивными файлами. Запись/Чтение фреймов/заголовков.

	/// <summary>
	/// Возвращает кадр, находящийся в архивном файле в позиции position.
	/// </summary>
	/// <param name="position">Позиция кадра в архивном файле.</param>
	/// <returns>Кадр.</returns>
	public ArchiveFrame ReadFrame(FrameDecodingService decoder, long position)
	{
		// Reads share one stream position, so seek and read must stay under one lock.
		lock (this.ReadLock)
		{
			ArchiveFrame archFrame = new ArchiveFrame(decoder);

			try
			{
				if (!this.EnsureOpenForRead())
				{
					LoggerFactory.LogError("Ошибка при открытии архивного файла для чтения.");
					return null;
				}

				//устанавливаем позицию в файле
				if (this.ReadStream.Position != position)
					this.ReadStream.Position = position;

				// A non-positive byte count means nothing usable was read, for example at the end
				// of written data, and is treated as no frame.
				int nBytes = archFrame.ReadFrom(this.ReadStream);

				//если все запись прочитана и не произошло ошибок, то вернуть созданный экземпляр записи
				if (nBytes > 0)
					return archFrame;
				return null;
			}
			catch (IOException ex)
			{
				LoggerFactory.LogException(ex, "Ошибка ввода-вывода при чтении архивных данных из файла. Файл будет закрыт.");
				// After an IO error the read stream is closed so the next call reopens it through
				// EnsureOpenForRead instead of reusing a broken handle.
				this.CloseReadStream();
				return null;
			}
			catch (Exception ex)
			{
				LoggerFactory.LogException(ex, "Ошибка при чтении архивных данных из архивного файла.");
				return null;
			}
		}
	}

	/// <summary>
	/// Получает заголовок архивного кадра с указанной позиции. Если позиция указана кривая, то метод вернет null.
	/// </summary>
	/// <param name="position">Позиция кадра в файле. Если вам нужно получить заголовок первого кадра, то ее следует выставить в 0.</param>
	/// <returns>Заголовок архивного кадра</returns>
	public ArchiveFrameHeader ReadFrameHeader(long position)
	{
		lock (this.ReadLock)
		{
			try
			{
				if (!this.EnsureOpenForRead())
				{
					LoggerFactory.LogError("Ошибка при открытии архивного файла для чтения.");
					return null;
				}

				byte[] buffer = new byte[ArchiveFrameHeader.Size];

				if (this.ReadStream.Position != position)
					this.ReadStream.Position = position;

				// A single Read call may return fewer bytes than asked; any short read is treated
				// as the end of the data.
				int i = this.ReadStream.Read(buffer, 0, buffer.Length);

				if (i == buffer.Length)
				{
					ArchiveFrameHeader archFrameHeader = new ArchiveFrameHeader();

					// An all-zero block is treated as unwritten space, not as a header, so reading
					// past the last frame stops here.
					if (EqualityHelper.IsBytesEmpty(buffer) || !archFrameHeader.TryParse(buffer, 0))
					{	//если прочитанные данные окажутся пустыми или заголовок не разобран, то
						LoggerFactory.LogError("Не смог прочитать с диска поврежденный заголовок кадра.");
						return null;
					}
					else						//то вернуть созданный экземпляр записи
						return archFrameHeader;
				}
				else						//запись перед самым концом архива. прочитать полный архив не удалось.
					return null;
			}
			catch (IOException ex)
			{
				LoggerFactory.LogException(ex, "Ошибка ввода-вывода при чтении архивного заголовка из файла. Файл будет закрыт.");
				this.CloseReadStream();
				return null;
			}
			catch (Exception ex)
			{
				LoggerFactory.LogException(ex, "");
				return null;
			}
		}
	}


	/// <summary>
	/// Записывает кадр в текущую позицию архивного файла. Позиция записи перемещается
	/// в конец записи.
	/// </summary>
	/// <param name="frame">Запись, которую требуется поместить в текущую позицию в архивном файле.</param>
	/// <returns>Позиция записи в архиве, если запись прошла успешно. null в противном случае.</returns>
	public ArchivePos WriteFrame(ArchiveFrame frame)
	{
		lock (this.WriteLock)
		{
			int bytesWritten = 0;
			// The returned position is captured before writing, so it marks where this frame
			// starts; the caller gets it only when at least one byte was written.
			ArchivePos archivePosition = new ArchivePos(this.archiveId, this.Header.FilePosition);
			long oldFilePos = this.Header.FilePosition;

			try
			{
				if (!this.EnsureOpenForWrite())
					return null;

				//откат назад на запись не в правильную позицию
				if (this.WriteStream.Position != this.Header.FilePosition)
					this.WriteStream.Position = this.Header.FilePosition;

				//запись фрейма
				bytesWritten = frame.WriteTo(this.WriteStream);
				DateTime reg = frame.frame.TimeStamp;
			}
			catch (IOException ex)
			{
				LoggerFactory.LogException(ex, "Ошибка ввода-вывода при записи архивного заголовка из файла. Файл будет закрыт.");
				this.CloseWriteStream();
				return null;
			}
			catch (Exception ex)
			{
				LoggerFactory.LogException(ex, "Ошибка при записи архивных данных в архивный файл.");
				bytesWritten = 0;
				// On a non-IO failure the stream is rewound to the pre-write position so the
				// finally block does not advance the fill position over a half-written frame.
				this.WriteStream.Position = oldFilePos;
			}
			finally
			{	//выставляем позицию заливки архивного файла в конец записанного
				// Runs on every path, including success and failure, so the fill position always
				// follows where the stream actually ended up; after a partial write that is past
				// the old position. If the stream was closed after an IOException it is left
				// unchanged.
				if (this.WriteStream != null)
					this.Header.FilePosition = this.WriteStream.Position;
			}

			//запись корректна
			if (bytesWritten > 0) return archivePosition;
			//запись не корректна
			return null;
		}
	}


	/// <summary>
	/// Записывает переданные данные в указанную позицию архивного файла.
	/// </summary>
	/// <param name="filePos">Позиция, с которой начнется запись.</param>
	/// <param name="data">Записываемые данные.</param>
	/// <returns>true, если запись выполнена успешно.</returns>
	public bool WriteRawData(long filePos, byte[] data)
	{
		lock (this.WriteLock)
		{
			try
			{
				if (!this.EnsureOpenForWrite())
					return false;
				// The position is set without a bounds check against DataSize; the fill position
				// in Header is not moved by raw writes.
				this.WriteStream.Position = filePos;
				this.WriteStream.Write(data, 0, data.Length);
				return true;
			}
			catch (IOException ex)
			{
				LoggerFactory.LogException(ex, "Ошибка ввода-вывода при записи сырых архивных данных из файла. Файл будет закрыт.");
				this.CloseWriteStream();
				return false;
			}
			catch (Exception ex)
			{
				LoggerFactory.LogException(ex, "Ошибка при записи сырых данных в архивный файл.");
				// Returns the stream to the fill position so the next frame write starts in the
				// right place.
				this.WriteStream.Position = this.Header.FilePosition;
				return false;
			}
		}
	}

	/// <summary>
	/// Записывает префикс файла. Записываемые данные:
	/// * DA653E75  : 16 байт (константа)
	/// * ID        : 16 байт (идентификатор архива)
	/// * Ok        : 1 байт  (константа 0x01)
	/// * UtcNow    : 8 байт (время начала заполнения архивного файла)
	/// Вызов метода эквивалентен записи сырых данных в файл с нулевого смещения.
	/// </summary>
        /// <returns>true, если запись прошла успешно, false в противном случае.</returns>
	public bool WritePrefix()
	{
		lock (this.WriteLock)
		{
			try
			{
				// Cleared first so a prefix that is rewritten, or fails midway, is checked again
				// by ValidateHeader instead of using a cached result.
				this.IsHeaderValid = false;

				if (!this.EnsureOpenForWrite())
					return false;

				//записали константу DA653E75, которая явл. как заголовок, так и признак типа файла
				this.WriteStream.Position = 0;
				// Prefix layout: 16 bytes of type id, 16 bytes of archive id, 1 byte 0x01, 8 bytes
				// of start time, so data must begin at offset 41 or later.
				this.WriteStream.Write(FileTypeIdBytes, 0, FileTypeIdBytes.Length);

				//записываем ID архива
				this.WriteStream.Write(this.archiveId.ToByteArray(), 0, this.archiveId.ToByteArray().Length);

				//записали, что файл можно использовать
				byte[] ok = { 0x01 };
				this.WriteStream.Write(ok, 0, ok.Length);

				//сохранение времени начала заполнения архива
				DateTime timeInUtc = DateTime.UtcNow;
				// ToBinary keeps the Kind flag, so reading back with DateTime.FromBinary restores
				// a UTC time.
				byte[] dateTime = BitConverter.GetBytes(timeInUtc.ToBinary());
				this.WriteStream.Write(dateTime, 0, dateTime.Length);
				return true;
			}
			catch (IOException ex)
			{
				LoggerFactory.LogException(ex, "Ошибка ввода-вывода при записи префикса архивного файла. Файл будет закрыт.");
				this.CloseWriteStream();
				return false;
			}
			catch (Exception e)
			{
				LoggerFactory.LogException(e, "Ошибка при записи начала заголовка архивного файла.");
				return false;
			}
			finally
			{	//установка позиции потока записи в текущую позицию заполнения
				// Every exit, including a successful prefix write, returns the stream to the fill
				// position so the next WriteFrame continues where data ends rather than right
				// after the prefix. A stream closed after an IOException is left alone.
				if (this.WriteStream != null)
					this.WriteStream.Position = this.Header.FilePosition;
			}
		}
	}


	/// <summary>
	/// Метод проверяет архивный файл на корректность. Проверяется только заголовок.
	/// </summary>
	/// <returns>true, если архив корректен, false в противном случае.</returns>
	public bool ValidateHeader()
	{
		lock (ReadLock)
		{
			try
			{
				//если заголовок уже проверен
				if (this.IsHeaderValid)
					return true;

				if (!this.EnsureOpenForRead())
				{
					LoggerFactory.LogError("Ошибка при открытии архивного файла для чтения.");
					return false;
				}

				this.ReadStream.Position = 0;
				byte[] data = new byte[16];

				//прочитали либо неполную константу DA653E75, либо файл не содержит константы DA653E75
				if (this.ReadStream.Read(data, 0, 16) != 16
					|| !EqualityHelper.AreBytesEquals(data, FileTypeIdBytes))
				{
					return false;
				}
			}
			catch (IOException ex)
			{
				LoggerFactory.LogException(ex, "Ошибка ввода-вывода при проверке корректности заголовка файла. Файл будет закрыт.");
				this.CloseReadStream();
				return false;
			}
			catch (Exception e)
			{
				LoggerFactory.LogException(e, "Ошибка при проверке на корректность заголовка архивного файла.");
				return false;
			}

			// Cached so later calls return without touching the disk until WritePrefix clears the
			// flag.
			this.IsHeaderValid = true;
			return true;
		}
	}

	/// <summary>
	/// Закрытие архивного файла.
	/// </summary>
	protected void CloseSafely()
	{
		try
		{
			// The write side is closed before the read side; a failure in either is logged and not
			// passed to the caller.
			this.TryCloseWrite(true);
			this.TryCloseRead(true);
		}
		catch (Exception e)
		{
			LoggerFactory.LogException(e, "Ошибка при закрытии архивного файла.");
		}
	}

	/// <summary>
	/// Закрывает файл записи ссылки, если с момента последнего открытия на запись
	/// прошло времени больше, чем DisposeIntervalMs.
	/// </summary>
	public void TryCloseWrite(bool force)
	{
		lock (this.WriteLock)
			if (force || Environment.TickCount - this.lastDisposeTick >= DisposeIntervalMs)
				if (force || TimeoutChecks.IsTimedOut(lastDisposeTick, 2 * 60 * 1000d))
					this.CloseWriteStream();
	}

	/// <summary>
	/// Закрывает файл чтения ссылки, если с момента последнего открытия 
	/// на чтение прошло времени больше, чем CloseIntervalMs.
	/// </summary>
	public void TryCloseRead(bool force)
	{
		lock (this.ReadLock)
		{
			try
			{
				// Same double check as for writing, using the 60-second read interval.
				if (force || Environment.TickCount - this.lastCloseTick >= CloseIntervalMs)
					if (force || TimeoutChecks.IsTimedOut(lastCloseTick, 60000D))
						this.CloseReadStream();
			}
			catch (Exception e)
			{
				LoggerFactory.LogException(e, "");
			}
		}
	}
#endregion
}
