using System.Collections.Generic;

/// <summary>
/// Collects chunks until a flush call and returns them joined into one frame; accumulated length is
/// capped by MaxCache.
/// </summary>
public class FrameAssembler2
{
	/// <summary>
	/// 0x2800000 is 41,943,040 bytes; once unflushed data exceeds it, everything collected so far
	/// is dropped.
	/// </summary>
	private const int MaxCache = 0x2800000; // 41,9 MB!
	private long lenAllBuffers = 0;
	private List<byte[]> lBuffer = new List<byte[]>(); // Буферы, из которых затем будет собран кадр.

	public FrameAssembler2()
	{
	}

    /// <summary>
    /// Очищает буфер
    /// </summary>
	public void Reset()
	{
		// Both the list and the running length must be cleared together, or the next flush would
		// allocate a frame larger than its content.
		lBuffer.Clear();
		lenAllBuffers = 0;
	}

    /// <summary>
    /// Добавляет сегмент в кэш. 
    /// Вместе с ним - формирует кадр.
    /// </summary>
	public byte[] AppendChunk(byte[] bytes, bool flush)
	{
		// A null chunk adds nothing and never triggers a flush, even when flush is true.
		if (bytes == null)
			return null;
		
		// *** Добавление сегмента в кэш.
		lBuffer.Add(bytes);
		// Running total lets the flush allocate the result once instead of summing the list again.
		lenAllBuffers += bytes.Length;

        // *** Формирование кадра из буферов.
		if (flush)
		{
			// Создание массива из буферов.
			byte[] result = new byte[lenAllBuffers];

			// Копирование информации из буферов в массив.
			int offset = 0;
			// Chunks are copied in the order they were added; for chunks of 3 and 5 bytes the
			// frame is 8 bytes with the second chunk at offset 3.
			for (int i = 0; i < lBuffer.Count; i++)
			{
				byte[] item = lBuffer[i];
				System.Buffer.BlockCopy(item, 0, result, offset, item.Length);
				offset += item.Length;
			}
			// Clearing after the copy starts the next frame empty; the returned array is not
			// shared with the cache.
			Reset();

            // Возврат сформированного кадра.
			return result;
		}
		else
		{
			// Проверка указателя лимита кэша.
			if (lenAllBuffers > MaxCache) 
			{
				// Over the limit the partial frame is discarded silently and null is returned, the
				// same as for an ordinary non-flushing call.
				Reset();
			}
			return null;
		}
	}
	
	/// <summary>
    /// Разбивает данные на сегменты, начинающиеся с ключа.
    /// Если за ключом следует байт 0xB6, остаток массива от этого вхождения возвращается целиком.
	/// </summary>
	public static List<byte[]> SplitOnDelimiter(byte[] source, byte[] key)
	{
        // Буфер для заполнения и возвращения сегментов.
		List<byte[]> result = new List<byte[]>(4);

        // Буфер входящих данных должен существовать и содержать хотя бы 1 байт.
        if ((source == null) || (key == null) || (source.Length < 1) || (key.Length < 1))
        {
            return result;
        }

        // Точка старта поиска.
		int nextBB = ByteSearch.IndexOf2(source, key, 0, source.Length);
		// Bytes before the first key occurrence are never returned.
		while (nextBB >= 0)
		{
			// Если следующий сегмент выходит за границу массива - то можно остановиться.
            if (nextBB + key.Length >= source.Length) 
            {
                // A key with no byte after it ends the search, so a key sitting at the very end of
                // source yields no segment.
                break;
            }

            // Если после ключа в следующем байте идёт B6 - то можно просто вернуть весь массив с текущим смещением!
			if (source[nextBB + key.Length] == 0xB6) 
			{
				// From this occurrence to the end of source is returned as one segment, ignoring
				// any later keys.
				byte[] buff = new byte[(source.Length - nextBB)];
				System.Buffer.BlockCopy(source, nextBB, buff, 0, buff.Length);
				result.Add(buff);
				break;
			}
			else
			{
                // Поиск следующего вхождения
                int next = ByteSearch.IndexOf2(source, key, nextBB + key.Length, source.Length - nextBB - key.Length);
				// A result of 0 is treated like not found; that cannot be a real match here
				// because the search starts past the first occurrence.
				if (next > 0)
				{
					// Each segment runs from one key up to, but not including, the next one.
					byte[] buff = new byte[(next - nextBB)];
					System.Buffer.BlockCopy(source, nextBB, buff, 0, buff.Length);
					result.Add(buff);
				}
				else
                {
                    // Вернуть внутренность массива
					byte[] buff = new byte[(source.Length - nextBB)];
					System.Buffer.BlockCopy(source, nextBB, buff, 0, buff.Length);
					result.Add(buff);
                }
				// When no further key is found next is negative and the loop ends after the tail
				// segment.
				nextBB = next;
			}
		}
		
		return result;
	}


    /// <summary>
    /// Возвращает сегменты, начинающиеся с каждого вхождения ключа.
    /// </summary>
    public static List<byte[]> SplitOnDelimiterShared(byte[] source, byte[] key)
    {
        // Буфер для заполнения и возвращения сегментов, содержащих 06 BA.
        List<byte[]> result = new List<byte[]>(4);

        // Буфер входящих данных должен существовать.
        if ((source == null) || (key == null) || (source.Length < 1) || (key.Length < 1))
        {
            return result;
        }

        // Точка старта поиска.
        int nextBB = ByteSearch.IndexOf2(source, key, 0, source.Length);

        // Поиск всех вхождений 06 BA.
        while (nextBB >= 0)
        {
            // Если следующий блок данных превышает длину входящего сегмента - закончить.
            if (nextBB + key.Length > source.Length)
            {
                break;
            }

            // Поиск следующего вхождения 06 BA (закончится он там, где надо - по тэгу заголовка).
            int next = ByteSearch.IndexOf2(source, key, nextBB + key.Length, source.Length - nextBB - key.Length);
            // Each segment starts at a key and ends just before the next key; the last one runs to
            // the end of source.
            if (next > 0)
            {
                // Дошли до искомого тэга - вернуть сегмент от первого вхождения (включая его).
                byte[] buff = new byte[next - nextBB];
                System.Buffer.BlockCopy(source, nextBB, buff, 0, buff.Length);
                // Unlike SplitOnDelimiter, a 0xB6 byte after the key gets no special handling
                // here.
                result.Add(buff);
            }
            else if (nextBB == 0)
            {
                // Вхождение является первым в сегменте - нужно вернуть сегмент целиком.
                // (признак - последнее вхождение в поисках 06 BA.)
                result.Add(source);
            }
            else
            {
                // Последнее вхождение в сегмент. Надо вернуть остаток сегмента от этого вхождения.
                byte[] buff = new byte[source.Length - nextBB];
                System.Buffer.BlockCopy(source, nextBB, buff, 0, buff.Length);
                result.Add(buff);
            }
            // A negative next ends the loop after the final segment is added.
            nextBB = next;
        }

        // Вернуть результат.
        return result;
    }


    /// <summary>
    /// Возвращает сегменты, начинающиеся с каждого вхождения ключа, - с дополнительным байтом спереди!
    /// </summary>
    public static List<byte[]> SplitOnDelimiterPadded(byte[] source, byte[] key)
    {
        // Буфер для заполнения и возвращения сегментов, содержащих 06 BA.
        List<byte[]> result = new List<byte[]>(4);

        // Буфер входящих данных должен существовать.
        if ((source == null) || (key == null) || (source.Length < 1) || (key.Length < 1))
        {
            return result;
        }

        // Точка старта поиска.
        int nextBB = ByteSearch.IndexOf2(source, key, 0, source.Length);

        // Поиск всех вхождений 06 BA.
        while (nextBB >= 0)
        {
            // Если следующий блок данных превышает длину входящего сегмента - закончить.
            if (nextBB + key.Length > source.Length)
            {
                break;
            }

            // Поиск следующего вхождения 06 BA (закончится он там, где надо - по тэгу заголовка).
            int next = ByteSearch.IndexOf2(source, key, nextBB + key.Length, source.Length - nextBB - key.Length);
            // Segments here are one byte longer than in SplitOnDelimiterShared; byte 0 is left as
            // zero and the key starts at index 1.
            if (next > 0)
            {
                // Дошли до искомого тэга - вернуть сегмент от первого вхождения (включая его).
                byte[] buff = new byte[next - nextBB + 1]; // Тут размер должен увеличиться на 1 байт! 
                // Destination offset 1 keeps the leading zero; for keys at 4 and 10 the segment is
                // 7 bytes, the last 6 being source[4..9].
                System.Buffer.BlockCopy(source, nextBB, buff, 1, buff.Length-1);
                result.Add(buff);
            }
            else if (nextBB == 0)
            {
                // When the only key is at offset 0 the whole source is copied after the leading
                // byte, the same as for the other segments.
                byte[] buff = new byte[source.Length + 1];
                System.Buffer.BlockCopy(source, 0, buff, 1, source.Length);
                result.Add(buff);
                // Вхождение является первым в сегменте - нужно вернуть сегмент целиком.
                // (признак - последнее вхождение в поисках 06 BA.)
            }
            else
            {
                // Последнее вхождение в сегмент. Надо вернуть остаток сегмента от этого вхождения.
                byte[] buff = new byte[source.Length - nextBB + 1];// Тут размер должен увеличиться на 1 байт! 
                // Tail segment also gets the zero byte in front; a key at 10 in a 16-byte source
                // gives 7 bytes.
                System.Buffer.BlockCopy(source, nextBB, buff, 1, buff.Length-1);
                result.Add(buff);
            }
            nextBB = next;
        }

        // Вернуть результат.
        return result;
    }
}
