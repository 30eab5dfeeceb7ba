/*
 * Splits a byte stream into bodies, each following a text header block that declares its length in
 * a Content-Length or DataLen line. GetFrameData loops over the buffer. Once a header is parsed
 * and enough bytes are buffered, it copies out exactly the declared length. Otherwise it parses a
 * header when enough bytes wait, moves unread bytes to the front when free space falls below
 * MaxGrowthChunk, and reads more. The inherited Buffer, ReadOffset, WriteOffset and BytesAvailable
 * are shared by both methods. BytesAvailable is reset to WriteOffset minus ReadOffset after each
 * change.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Basic;
using Basic.Utils;
using Basic.Utils.Streams;


public class MultipartFrameReader2 : FrameBufferReader
{
    private bool headerFound;
    private string contentType;
    private int contentLength;

    public MultipartFrameReader2(Stream stream)
        : base(stream)
    {
        // The 14 characters of "Content-Length" are the minimum number of buffered bytes before a
        // header parse is tried.
        LastFrameSize = "Content-Length".Length;
        headerFound = false;
        contentLength = -1;
        contentType = String.Empty;
    }

    private bool ParseHeader()
    {
        bool found = false;
        int i = ReadOffset + 45;
        int j = i;
        int a = (i + 1);
        while (found == false && i < WriteOffset)
        {
            // Lines end at LF (10). A trailing CR stays in the line, and Trim removes it for the
            // blank-line test.
            if (Buffer[i] == 10)
            {
                String currentBuffer = System.Text.Encoding.ASCII.GetString(Buffer, j, i - j);
                j = i + 1;
                currentBuffer.ToLower();
                if (currentBuffer.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
                    // The first run of digits is used. For example, "Content-Length: 5120" gives
                    // 5120.
                    Match m = Regex.Match(currentBuffer, @"\d+");
                    if (m != Match.Empty)
                    {
                        contentLength = int.Parse(m.Value);
                    }
                }
                if (currentBuffer.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                {
                    Match m = Regex.Match(currentBuffer, @"\d+");
                    if (m != Match.Empty)
                    {
                        contentLength = int.Parse(m.Value);
                    }
                }
                if (currentBuffer.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                {
                    string[] subStrings = currentBuffer.Split(':');
                    if(subStrings.Length > 1)
                    {
                        contentType = subStrings[1].Trim();
                    }
                }
                // The header ends at a blank line, but only after a positive length has been read.
                found = contentLength > 0 && currentBuffer.Trim().Length == 0;
            }
            i++;
        }

        if (found)
        {
            // i is one past the blank line's LF, so ReadOffset now points at the first body byte.
            ReadOffset = i;
            BytesAvailable = WriteOffset - ReadOffset;
        }
        else
        {
            // On failure the offsets are not moved, so the next attempt rescans the same bytes
            // once more have arrived.
            contentLength = -1;
        }

        return found;
    }

    /// <summary>
    /// Функция метод прочитает следующий блок данных из потока и вернет его пользователю.
    /// </summary>
    /// <returns>
    /// Возвратит ссылку на массив, содержащий блок прочитанных данных.
    /// </returns>
    /// <exception cref="System.Exception">
    /// В случае возникновения ошибки при обработке потока выбросит исключение.
    /// </exception>
    public override byte[] GetFrameData()
    {
        byte[] result = null;
        contentLength = -1;
        contentType = string.Empty;
        while (result == null)
        {
            if (BytesAvailable >= contentLength && headerFound == true)
            {
                result = new byte[contentLength];
                System.Buffer.BlockCopy(Buffer, ReadOffset, result, 0, contentLength);
                ReadOffset += contentLength;
                BytesAvailable = WriteOffset - ReadOffset;
                headerFound = false;
                break;
            }

            if (BytesAvailable > LastFrameSize && headerFound == false)
            {
                headerFound = ParseHeader();
            }

            if (headerFound == false || BytesAvailable < contentLength)
            {
                // When little space is left, unread bytes are moved to the start of the buffer.
                // For example, 300 unread bytes at ReadOffset 9000 end up at 0 to 299, and
                // WriteOffset becomes 300.
                if (BufferCapacity - WriteOffset < MaxGrowthChunk)
                {
                    if (BytesAvailable != 0 && ReadOffset != 0)
                    {
                        if (BytesAvailable + ReadOffset <= Buffer.Length)
                        {
                            System.Buffer.BlockCopy(Buffer, ReadOffset, Buffer, 0, BytesAvailable);
                        }
                        else
                        {
                            throw new Exception("Ошибка: " + BytesAvailable.ToString() + " + " + ReadOffset.ToString() + " > " + Buffer.Length.ToString());
                        }
                    }
                    ReadOffset = 0;
                    WriteOffset = BytesAvailable;
                }

                // A read of zero bytes, such as at the end of the stream, makes the method return
                // null and drops any partial body.
                if (ReadBytes(MaxGrowthChunk) == 0)
                {
                    return null;
                }
            }
        }
        return result;
    }

    public int ContentLength
    {
        get
        {
            return contentLength;
        }
    }
    public string ContentType
    {
        get
        {
            return contentType;
        }
    }
}
