using System;
using System.Runtime.InteropServices;
using Basic.Data;
using Basic.Exceptions;

/// <summary>
/// Класс, для сбора крупных кусков информации из маленьких кусков
/// </summary>
public class ByteBuffer
{
	/// <summary>
	/// Инициализирует новый экземпляр <see cref="ByteBuffer"/> класса
	/// </summary>
	/// <param name="maxChunkMegaBytes">Максимальный размер куска информации</param>
	public ByteBuffer(int maxChunkMegaBytes = 10)
	{
		// The limit is given in mebibytes, so 10 becomes 10 * 1048576 = 10485760 bytes; growth
		// past this throws instead of resizing.
		_maxChunkSize = maxChunkMegaBytes * 0x100000;
		// One chunk object is reused by every TakeChunk call, so a returned chunk is overwritten
		// by the next take.
		_byteDataChunk = new ByteDataChunk(_buffer, 0, 0);
	}

	/// <summary>
	/// Очищает буфер
	/// </summary>
	public void Reset()
	{
		// Only the length is cleared; the array keeps its grown size and old bytes.
		_bufferLength = 0;
	}

	/// <summary>
	/// Длина накопленных данных
	/// </summary>
	public Int32 WrittenCount
	{
		get { return _bufferLength; }
	}

	/// <summary>
	/// Добавляет в хвост данные
	/// </summary>
	/// <param name="byteDataChunk">Данные</param>
	public void Write(ByteDataChunk byteDataChunk)
	{
		if (byteDataChunk == null)
			throw new ArgumentNullException("byteDataChunk");

		Write(byteDataChunk.Buffer, byteDataChunk.BeginOffset, byteDataChunk.Length);
	}

	/// <summary>
	/// Добавляет в хвост данные
	/// </summary>
	/// <param name="bytes">Данные</param>
	public void Write(byte[] bytes)
	{
		if (bytes == null)
			throw new ArgumentNullException("bytes");

		Write(bytes, 0, bytes.Length);
	}

	/// <summary>
	/// Добавляет в хвост данные
	/// </summary>
	/// <param name="bytes">Данные</param>
	/// <param name="begin">Начало данных для добавления</param>
	/// <param name="length">Длина данных для добавления</param>
	public void Write(byte[] bytes, int begin, int length)
	{
		if (bytes == null)
			throw new ArgumentNullException("bytes");

		// Capacity is ensured before copying, so a failed size check leaves the buffer and its
		// length unchanged.
		var shouldBeLength = ResizeIfNeed(length);
		Buffer.BlockCopy(bytes, begin, _buffer, _bufferLength, length);
		_bufferLength = shouldBeLength;
	}

	private int ResizeIfNeed(int addLength)
	{
		var shouldBeLength = _bufferLength + addLength;
		if (_buffer.Length >= shouldBeLength)
			return shouldBeLength;

		// The new size comes from BufferSizeCalculator.Round, and it is this rounded value, not
		// the exact need, that is checked against the limit.
		var newLength = BufferSizeCalculator.Round(shouldBeLength);

		if (newLength > _maxChunkSize)
		{
			throw new DataSizeOutOfRangeException("Размер кадра вышел за максимальный допустимый размер.");
		}

		Array.Resize(ref _buffer, newLength);
		// Array.Resize allocates a new array, so the shared chunk must be pointed at it or it
		// would keep referring to the old one.
		_byteDataChunk.Buffer = _buffer;

		return shouldBeLength;
	}

	/// <summary>
	/// Добавляет в хвост данные из неуправляемой памяти
	/// </summary>
	/// <param name="ptr">Данные</param>
	/// <param name="length">Длина данных</param>
	public void Write(IntPtr ptr, int length)
	{
		var shouldBeLength = ResizeIfNeed(length);

		// The caller must guarantee that ptr points to at least length readable bytes.
		Marshal.Copy(ptr, _buffer, _bufferLength, length);
		_bufferLength = shouldBeLength;
	}

	/// <summary>
	/// Возвращает данные. Данные больше не хранятся в буфере. Если данные необходимо хранить, их нужно скопировать.
	/// </summary>
	/// <returns>Данные</returns>
	public ByteDataChunk TakeChunk()
	{
		// The returned chunk shares the internal array; writes after this call overwrite its
		// contents.
		_byteDataChunk.BeginOffset = 0;
		_byteDataChunk.Length = _bufferLength;

		_bufferLength = 0;
		return _byteDataChunk;
	}

	/// <summary>
	/// Буфер
	/// </summary>
	private byte[] _buffer = new byte[65536];

	/// <summary>
	/// Длина данных в буфере
	/// </summary>
	private Int32 _bufferLength;

	/// <summary>
	/// Максимальный размер буфера
	/// </summary>
	private readonly Int64 _maxChunkSize;

	private readonly ByteDataChunk _byteDataChunk;
}
