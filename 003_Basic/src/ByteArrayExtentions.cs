/*
 * Byte-search and comparison helpers over a buffer window given as array, start and count, or as a
 * ByteDataChunk whose Buffer, BeginOffset and Length are passed on as that window. IndexOf is the
 * core: Contains, the chunk overload and ForEachMatch are built on it, while StartsWith also
 * serves EndsWith. Searches return the first match as an absolute array index, or -1.
 * ContentEquals and IsZeroArray compare contents, and GetBit and IsBitSet read single bits of an
 * int.
 */
using System;
using Basic.Data;

public static class ByteArrayExtentions
{
    public static bool StartsWith(ByteDataChunk chunk, byte[] pattern)
    {
        return StartsWith(chunk.Buffer, chunk.BeginOffset, chunk.Length, pattern);
    }
    public static bool StartsWith(byte[] bytes, int bytesBegin , int bytesLength , byte[] pattern)
    {
        // This also keeps the loop from reading past the window; an empty pattern always matches.
        if (bytesLength < pattern.Length) return false;

        for (int patternIndex = 0; patternIndex < pattern.Length; patternIndex++)
        {
            if (pattern[patternIndex] != bytes[bytesBegin + patternIndex]) return false;
        }
        return true;
    }

    private static bool EqualsAtIndex(byte[] array, int index, byte[] pattern)
    {
        for (int i = 0; i < pattern.Length; i++)
        {
            if (array[index + i] != pattern[i]) return false;
        }
        return true;
    }


    public static int IndexOf(byte[] arraySource, byte[] arrayPattern, int startIndex, int count)
    {
        if (arraySource == null) throw new System.ArgumentNullException("arraySource");
        if (arrayPattern == null) throw new System.ArgumentNullException("arrayPattern");
        if (count < 0) throw new System.ArgumentOutOfRangeException("count");
        if (startIndex < 0 || startIndex > arraySource.Length) throw new System.ArgumentOutOfRangeException("startIndex");

        // Covers count 0 with a non-empty pattern; an empty pattern falls through and matches at
        // startIndex.
        if (count < arrayPattern.Length) return -1; // массив-источник меньше паттерна

        // Last start where the whole pattern still fits: startIndex 2, count 5, pattern length 3
        // tries 2, 3 and 4.
        var finish = count + startIndex - arrayPattern.Length;
        for (int i = startIndex; i <= finish; i++)
        {
            if (EqualsAtIndex(arraySource, i, arrayPattern)) return i;
        }
        return -1;
    }

    public static bool Contains( byte[] arraySource , byte[] pattern )
    {
        return IndexOf(arraySource, pattern, 0, arraySource.Length) != -1;
    }
    
    public static int IndexOfByte(byte[] arraySource, byte b, int startIndex, int count)
    {
        if (arraySource == null) throw new System.ArgumentNullException("arraySource");
        if (count < 0) throw new System.ArgumentOutOfRangeException("count");
        if (startIndex < 0 || startIndex > arraySource.Length) throw new System.ArgumentOutOfRangeException("startIndex");

        // Unlike IndexOf, a single byte needs no fit check, so every index in the window is tried.
        for (int i = startIndex; i < startIndex + count; i++)
        {
            if (arraySource[i] == b) return i;
        }
        return -1;
    }

    public static int IndexOf( ByteDataChunk arraySource, byte[] pattern)
    {
        return IndexOf(arraySource.Buffer, pattern, arraySource.BeginOffset, arraySource.Length);
    }

    public static int IndexOfUInt32(byte[] arraySource, int startIndex, int count, uint pattern)
    {
        if (arraySource == null) throw new ArgumentNullException("arraySource");
        if (count < 0) throw new ArgumentOutOfRangeException("count");
        if (startIndex < 0 || startIndex > arraySource.Length) throw new ArgumentOutOfRangeException("startIndex");
        
        // Windows shorter than four bytes leave finish below startIndex and give -1.
        var finish = count + startIndex - 4;
        for (int i = startIndex; i <= finish; i++ )
        {
            // BitConverter reads the four bytes in the machine's byte order, so on little-endian
            // hosts bytes 00 00 00 01 equal pattern 0x01000000.
            if (BitConverter.ToUInt32(arraySource , i) == pattern) return i;
        }
        return -1;
    }

    public static int IndexOfUInt24(byte[] arraySource,  int startIndex, int count, uint pattern )
    {
        if (arraySource == null) throw new ArgumentNullException("arraySource");
        if (count < 0) throw new ArgumentOutOfRangeException("count");
        if (startIndex < 0 || startIndex > arraySource.Length) throw new ArgumentOutOfRangeException("startIndex");
        
        var finish = count + startIndex - 3;
        for (int i = startIndex; i <= finish; i++)
        {
            // Bytes are combined little-endian by hand: 00 00 01 matches pattern 0x010000,
            // whatever the host order.
            if ((arraySource[i] | arraySource[i+1] << 8 | arraySource[i+2] << 16) ==  pattern) return i;
        }
        return -1;
    }
    
    public static bool ContentEquals(byte[] first, byte[] second)
    {
        // Two null arrays also count as unequal.
        if (first == null || second == null) return false;
        
        if (first.Length != second.Length) return false;

        var length = first.Length;

        for (int n = 0; n < length; n++)
        {
            if (first[n] != second[n]) return false;
        }
        return true;
    }
    public static bool ContentEquals(byte[] first, int firstOffset , int firstCount ,  byte[] second , int secondOffset , int secondCount)
    {
        // A count reaching past either array's end yields false instead of an exception.
        if (first == null || second == null || firstCount > first.Length - firstOffset || secondCount > second.Length - secondOffset ) return false;
        
        if (firstCount != secondCount) return false;

        for (int n = 0; n < firstCount; n++)
        {
            if (first[n + firstOffset] != second[n + secondOffset]) return false;
        }
        return true;
    }

    /// <summary>
    /// Hands chunkSink each piece of the window that starts at a pattern occurrence and runs up to
    /// the next occurrence or the window's end; bytes before the first occurrence are never passed.
    /// Example: window AxxAyy with pattern A yields (0, 3) and (3, 3). Offset must lie inside
    /// buffer, so an empty buffer throws.
    /// </summary>
    public static void ForEachMatch(System.Action<byte[], int, int> chunkSink, byte[] buffer, byte[] pattern, int offset = 0, int count = 0)
    {
        if (buffer == null) throw new System.ArgumentNullException("buffer");
        if (pattern == null) throw new System.ArgumentNullException("pattern");
        if (offset < 0 || offset >= buffer.Length) throw new System.ArgumentOutOfRangeException("offset");
        // Count 0 means the rest of the buffer from offset, so an empty window can't be asked for.
        if (count == 0) count = buffer.Length - offset;

        if (count < 0 || count + offset > buffer.Length) throw new System.ArgumentOutOfRangeException("count");


        int currentChunkBeginIndex = IndexOf(buffer, pattern, offset, count); // индекс паттерна
        while (currentChunkBeginIndex != -1) // пока паттерн находится
        {
            // The next search starts after the current match, so occurrences overlapping it are
            // skipped, and the loop ends once IndexOf returns -1.
            int nextPatternIndex =
                IndexOf(buffer, pattern, currentChunkBeginIndex + pattern.Length, offset + count - currentChunkBeginIndex - pattern.Length); 
            // позиция следующего паттерна //  на последней итерации вернёт -1

            if (nextPatternIndex > 0) // следующий паттерн найден
            {
                chunkSink(buffer, currentChunkBeginIndex, nextPatternIndex - currentChunkBeginIndex);
            }
            else
            {
                chunkSink(buffer, currentChunkBeginIndex, offset + count - currentChunkBeginIndex);
                // обрабатываем остаток за последним паттерном (конец буфера)
            }
            currentChunkBeginIndex = nextPatternIndex;
        }
    }

    public static bool IsZeroArray(byte[] array)
    {
        // An empty array throws, since count 0 is rejected below.
        return IsZeroArray(array, 0, array.Length);
    }
    public static bool IsZeroArray(byte[] array, int offset, int count)
    {
        if (array == null) throw new ArgumentNullException("buffer");
        if (count <= 0 || count + offset > array.Length) throw new ArgumentOutOfRangeException("count");

        for (int n = offset; n < offset + count; n++)
        {
            if (array[n] != 0) return false;
        }
        return true; 
    }
    public static bool IsBitSet(int p, int shift)
    {
        return GetBit(p, shift) == 1;
    }
    public static int GetBit(int p, int shift)
    {
        // Shift binds tighter than &, so this is (p >> shift) & 1, always 0 or 1.
        return p >> shift & 1;
    }

    // 006 MobotixCamMjpegImageTransport.cs calls it. Whether the chunk's last bytes are the pattern, as
    // StartsWith tells of its first.
    public static bool EndsWith(ByteDataChunk chunk, byte[] pattern)
    {
        if (chunk.Length < pattern.Length) return false;
        // The length check keeps the computed start from falling before BeginOffset.
        return StartsWith(chunk.Buffer, chunk.BeginOffset + chunk.Length - pattern.Length, pattern.Length, pattern);
    }

    /// <summary>
    /// Plain holder for an array window; nothing validates the three fields.
    /// </summary>
    public class ByteSegment
    {
        public byte[] Data;
        public int Offset;
        public int Count;

        public ByteSegment(byte[] data, int offset, int count)
        {
            Data = data;
            Offset = offset;
            Count = count;
        }
    }
}
