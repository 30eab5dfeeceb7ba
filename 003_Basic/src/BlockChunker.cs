using System;
using Gardalor;
using Basic.Data;

/// <summary>
/// Класс разбивает буфер на куски новых буферов одной длины и в конце добавляет оставшиеся данные
/// </summary>
public class BlockChunker
{
	/// <summary>
	/// Изначальная длина кадра
	/// </summary>
	private Int32 _baseFrameLength;

	/// <summary>
	/// Буфер остатка данных
	/// </summary>
	private Byte[] _newBuffer;

	/// <summary>
	/// Буфер выходных кадров
	/// </summary>
	private Byte[] _frameBuffer;

	/// <summary>
	/// Длина остатка данных
	/// </summary>
	private Int32 _newBufferLength;

	/// <summary>
	/// Буфер заголовка
	/// </summary>
	private readonly ByteDataChunk _headerByteDataChunk = new ByteDataChunk();

	/// <summary>
	/// Инициализирует экземпляр класса <see cref="BlockChunker"/>
	/// </summary>
	/// <param name="frameLength"> Длина кадра </param>
	public BlockChunker(Int32 frameLength)
	{
		_newBufferLength = 0;

		BlockSize = frameLength;
	}

	/// <summary>
	/// Переразбивает буфер входного потока на буфера одинаковые по размеру
	/// </summary>
	/// <param name="buffer"> Входной буфер </param>
	/// <returns>Возвращает массив буферов одной длины</returns>
	public ByteDataChunk Push(Byte[] buffer)
	{
		return Push(buffer, 0, buffer.Length);
	}

	/// <summary> Переразбивает буфер входного потока на буфера одинаковые по размеру</summary>
	/// <param name="referencedBytes"> Входной буфер </param>
	/// <returns>Возвращает массив буферов одной длины</returns>
	public ByteDataChunk Push(IReferencedBytes referencedBytes)
	{
		return Push(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length);
	}

	/// <summary> Переразбивает буфер входного потока на буфера одинаковые по размеру</summary>
	/// <param name="buffer"> Входной буфер </param>
	/// <param name="begin"> Смещение начала буфера </param>
	/// <param name="count"> Длина буфера </param>
	/// <returns>Возвращает массив буферов одной длины</returns>
	public ByteDataChunk Push(Byte[] buffer, Int32 begin, Int32 count)
	{
		var needLength = _newBufferLength + count;
		var framesCount = needLength / _baseFrameLength;

		if (needLength < _baseFrameLength)
		{
			Buffer.BlockCopy(buffer, begin, _newBuffer, _newBufferLength, count);
			_newBufferLength += count;

			return null;
		}

		// Only whole frames go out: with frame 100, a remainder of 30 and count 250, needLength
		// 280 gives 2 frames (200 bytes) and leaves 80 in the remainder.
		var frameUsedLength = framesCount * _baseFrameLength;

		// The output array only grows, so a chunk returned earlier is overwritten by the next call
		// that emits frames.
		if (_frameBuffer == null || _frameBuffer.Length < frameUsedLength)
		{
			_frameBuffer = new Byte[frameUsedLength];
		}

		// The held-back remainder must go first so the byte order of the stream is kept.
		if (_newBufferLength != 0)
		{
			Buffer.BlockCopy(_newBuffer, 0, _frameBuffer, 0, _newBufferLength);
		}

		Buffer.BlockCopy(buffer, begin, _frameBuffer, _newBufferLength, frameUsedLength - _newBufferLength);

		// The input bytes after the emitted frames, that is count + remainder - frameUsedLength,
		// are held until the next call.
		var endnewBufferSize = count - frameUsedLength + _newBufferLength;
		if (endnewBufferSize != 0)
		{
			Buffer.BlockCopy(buffer, begin + frameUsedLength - _newBufferLength, _newBuffer, 0, endnewBufferSize);
		}

		_newBufferLength = endnewBufferSize;

		_headerByteDataChunk.Buffer = _frameBuffer;
		_headerByteDataChunk.BeginOffset = 0;
		_headerByteDataChunk.Length = frameUsedLength;

		return _headerByteDataChunk;
	}

	/// <summary>
	/// Переразбивает буфер входного потока на буфера одинаковые по размеру
	/// </summary>
	/// <param name="buffer">Входной буфер</param>
	/// <returns>Возвращает массив буферов одной длины</returns>
	public ByteDataChunk[] PushAll(Byte[] buffer)
	{
		return PushAll(buffer, 0, buffer.Length);
	}

	/// <summary>
	/// Переразбивает буфер входного потока на буфера одинаковые по размеру
	/// </summary>
	/// <param name="referencedBytes">Входной буфер</param>
	/// <returns>Возвращает массив буферов одной длины</returns>
	public ByteDataChunk[] PushAll(IReferencedBytes referencedBytes)
	{
		return PushAll(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length);
	}

	/// <summary>
	/// Переразбивает буфер входного потока на буфера одинаковые по размеру
	/// </summary>
	/// <param name="buffer">Входной буфер</param>
	/// <param name="begin">Смещение начала буфера</param>
	/// <param name="count">Длина буфера</param>
	/// <returns>Возвращает массив буферов одной длины</returns>
	public ByteDataChunk[] PushAll(Byte[] buffer, Int32 begin, Int32 count)
	{
		var needLength = _newBufferLength + count;
		var framesCount = needLength / _baseFrameLength;

		if (needLength < _baseFrameLength)
		{
			Buffer.BlockCopy(buffer, begin, _newBuffer, _newBufferLength, count);
			_newBufferLength += count;
			return null;
		}

		var frames = new ByteDataChunk[framesCount];

		var shouldBeBeginningLength = begin + count;

		for (var i = 0; i < framesCount; i++)
		{
			if (_newBufferLength != 0)
			{
				// Only the first frame can contain held-back bytes; it takes frame - remainder
				// bytes from the input to complete it.
				var shouldBeBeginningOfCurrentBufferLength = begin + (_baseFrameLength - _newBufferLength);
				var currentBufferLength = shouldBeBeginningOfCurrentBufferLength - begin;

				if (_frameBuffer == null || _frameBuffer.Length < _baseFrameLength)
				{
					_frameBuffer = new Byte[_baseFrameLength];
				}

				Buffer.BlockCopy(_newBuffer, 0, _frameBuffer, 0, _newBufferLength);
				Buffer.BlockCopy(buffer, begin, _frameBuffer, _newBufferLength, currentBufferLength);

				_newBufferLength = 0;
				begin += currentBufferLength;

				// Every frame built from the remainder shares _frameBuffer, so it stays valid only
				// until the next call that completes a remainder.
				frames[i] = new ByteDataChunk(_frameBuffer, 0, _baseFrameLength);
				continue;
			}
			else
			{
				// Frames taken entirely from the input refer to the caller's array without
				// copying, so that array must not be reused while the frames are in use.
				frames[i] = new ByteDataChunk(buffer, begin, _baseFrameLength);
				begin += _baseFrameLength;
				continue;
			}
		}

		// Whatever is left from the input after the last whole frame is always shorter than one
		// frame and becomes the new remainder.
		var minLength = shouldBeBeginningLength - begin;

		if (minLength != 0)
		{
			Buffer.BlockCopy(buffer, begin, _newBuffer, 0, minLength);
		}

		_newBufferLength = minLength;

		return frames;
	}

	/// <summary>
	/// Сбрасывает накопленный остаток данных
	/// </summary>
	public void Reset()
	{
		_newBufferLength = 0;
	}

	/// <summary>
	/// Длина кадра
	/// </summary>
	public Int32 BlockSize
	{
		get { return _baseFrameLength; }
		set
		{
			if (_baseFrameLength == value) return;

			_baseFrameLength = value;
			var currentBuffer = new Byte[_baseFrameLength];
			if (_newBuffer != null)
			{
				// When the block size shrinks, held bytes beyond the new size are dropped and
				// _newBufferLength is reduced to match.
				Buffer.BlockCopy(_newBuffer, 0, currentBuffer, 0, Math.Min(_baseFrameLength, _newBufferLength));
				_newBufferLength = Math.Min(_baseFrameLength, _newBufferLength);
			}

			_newBuffer = currentBuffer;
		}
	}
}
