using System;
using System.Collections.Generic;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;

public class RtpFrameAssembler
{
    // Константа буфера данных
    private const long MaxBufferSize = 41943040L;
    private long totalLength;
    
    // Лист последних байт, используемых в нахождении кусочка H.264 от предыдущего пакета
    private List<byte[]> chunks = new List<byte[]>();

    public RtpFrameAssembler() { }

    // очистка лишнего буфера 
    public void Reset()
    {
        chunks.Clear();
        totalLength = 0;
    }
    // Записать буфер оптимальной длины
    public byte[] Append(byte[] b, bool c)
    {
        // A null chunk is ignored and leaves the pending data as it was.
        if (b == null) { return null; }
        chunks.Add(b); // добавляем новые байты
        totalLength += b.Length; // накапливаем общий размер буфера
         // накапливать буфер, пока не появится полный кадр
        if (c) // принудительное обновление буфера после накопления полного пакета, то есть кадра
        {
            // totalLength stays below MaxBufferSize plus one chunk, so the size fits the array
            // limit.
            byte[] lb = new byte[totalLength]; // выделяем память под результирующий буфер
            int bs = 0; // подсчитываем длину новых байт
            for (int i = 0; i < chunks.Count; i++)
            {
                byte[] cp = chunks[i]; // копируем в память из листа по одному массиву байт
                System.Buffer.BlockCopy(cp, 0, lb, bs, cp.Length);  // добавляяем в результирующий буфер "накопитель"
                bs += cp.Length; // новая длина результирующего буфера "накопителя"
            }
            Reset(); // очищаем память в листе
            return lb; // возвращаем буфер, который был накоплен с последнего обновления и полностью готов к обработке
        }
        else
        {
            // Over the cap, all pending chunks are dropped silently. The frame being assembled is
            // lost, and the next flush returns only later data.
            if (totalLength > MaxBufferSize)
            {
                Reset();  // Просто обновляет память по условию
            }
            return null; // возвращает нуль
        }
    }

    /// <summary>
    /// Each piece starts at a delimiter and includes it. Bytes before the first delimiter are
    /// discarded.
    /// </summary>
    public static List<byte[]> SplitAtMarkerByte(byte[] rb, byte[] delimiter)
    {
        List<byte[]> rbs = new List<byte[]>(4);
        if (rb == null || delimiter == null || rb.Length < 1 || delimiter.Length < 1) { return rbs; } // проверка на пусто

        int start = ByteSearch.IndexOf(rb, delimiter, 0, rb.Length); // ищем индекс начала кадра
        while (start >= 0)
        {
            // A delimiter with no byte after it at the end of rb ends the search and is not
            // emitted.
            if (start + delimiter.Length >= rb.Length) { break; }
            // When the byte after the delimiter is 182, everything from there to the end of rb
            // becomes one final piece, and no further delimiters are searched for.
            if (rb[start + delimiter.Length] == 182)
            {
                byte[] tail = new byte[rb.Length - start];
                System.Buffer.BlockCopy(rb, start, tail, 0, tail.Length);
                rbs.Add(tail);
                break;
            }
            else
            {
                // вычисляем старт следующего кадра
                int next = ByteSearch.IndexOf(rb, delimiter, start + delimiter.Length, rb.Length - start - delimiter.Length);
                // next is never 0 here, because the search begins after start. A value above 0
                // means another delimiter was found.
                if (next > 0)
                {
                    byte[] lastData = new byte[next - start];
                    System.Buffer.BlockCopy(rb, start, lastData, 0, lastData.Length);
                    rbs.Add(lastData);
                }
                else
                {
                    byte[] lastData = new byte[rb.Length - start];
                    System.Buffer.BlockCopy(rb, start, lastData, 0, lastData.Length);
                    rbs.Add(lastData);
                }
                start = next;
            }
        }
        return rbs;
    }

    public static List<byte[]> SplitAfterDelimiter(byte[] rb, byte[] delimiter)
    {
        List<byte[]> rbs = new List<byte[]>(4);
        if (rb == null || delimiter == null || rb.Length < 1 || delimiter.Length < 1) { return rbs; }
        int start = ByteSearch.IndexOf(rb, delimiter, 0, rb.Length); // индекс начала кадра IFrame
        while (start >= 0)
        {
            // Unlike SplitAtMarkerByte, a delimiter at the very end is emitted as a piece
            // containing only the delimiter.
            if (start + delimiter.Length > rb.Length) { break; }
            int next = ByteSearch.IndexOf(rb, delimiter, start + delimiter.Length, rb.Length - start - delimiter.Length);
            if (next > 0)
            {
                byte[] lastData = new byte[next - start];
                System.Buffer.BlockCopy(rb, start, lastData, 0, lastData.Length);
                rbs.Add(lastData);
            }
            else
            {
                byte[] lastData = new byte[rb.Length - start];
                System.Buffer.BlockCopy(rb, start, lastData, 0, lastData.Length);
                rbs.Add(lastData);
            }
            start = next;
        }
        return rbs;
    }

    public static List<byte[]> SplitWithLeadingOffset(byte[] rb, byte[] delimiter)
    {
        List<byte[]> rbs = new List<byte[]>(4);
        if (rb == null || delimiter == null || rb.Length < 1 || delimiter.Length < 1) { return rbs; }
        
        int start = ByteSearch.IndexOf(rb, delimiter, 0, rb.Length);
        while (start >= 0)
        {
            if (start + delimiter.Length > rb.Length) { break; }
            int next = ByteSearch.IndexOf(rb, delimiter, start + delimiter.Length, rb.Length - start - delimiter.Length);
            if (next > 0)
            {
                // Each piece has one spare byte at index 0, left as zero for the caller to fill.
                // Example: a piece spanning 10 bytes of rb becomes an 11-byte array.
                byte[] lastData = new byte[next - start + 1]; // в начало пишем тип, поэтому +1
                System.Buffer.BlockCopy(rb, start, lastData, 1, lastData.Length - 1);
                rbs.Add(lastData);
            }
            else
            {
                byte[] lastData = new byte[rb.Length - start + 1];
                System.Buffer.BlockCopy(rb, start, lastData, 1, lastData.Length - 1);
                rbs.Add(lastData);
            }
            start = next;
        }
        return rbs;
    }
}
