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
        MinHeaderScanLength = "Content-Length".Length;
        headerFound = false;
        contentLength = -1;
        contentType = String.Empty;
    }

    private bool ParseHeader()
    {
        bool found = false;
        int i = BufferStart + 45;
        int j = i;
        int a = (i + 1);
        while (found == false && i < BufferEnd)
        {
            if (Buffer[i] == 10)
            {
                String currentBuffer = System.Text.Encoding.ASCII.GetString(Buffer, j, i - j);
                j = a + 1;
                currentBuffer.ToLower();
                if (currentBuffer.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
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
                found = contentLength > 0;
            }
            i++;
        }

        if (found)
        {
            BufferStart = i;
            AvailableBytes = BufferEnd - BufferStart;
        }
        else
        {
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
    public override byte[] ReadNextPart()
    {
        byte[] result = null;
        contentLength = -1;
        contentType = string.Empty;
        while (result == null)
        {
            if (AvailableBytes >= contentLength && headerFound == true)
            {
                result = new byte[contentLength];
                System.Buffer.BlockCopy(Buffer, BufferStart, result, 0, contentLength);
                BufferStart += contentLength;
                AvailableBytes = BufferEnd - BufferStart;
                headerFound = false;
                break;
            }

            if (AvailableBytes > MinHeaderScanLength && headerFound == false)
            {
                headerFound = ParseHeader();
            }

            if (headerFound == false || AvailableBytes < contentLength)
            {
                if (BufferCapacity - BufferEnd < ReadChunkSize)
                {
                    if (AvailableBytes != 0 && BufferStart != 0)
                    {
                        if (AvailableBytes + BufferStart <= Buffer.Length)
                        {
                            System.Buffer.BlockCopy(Buffer, BufferStart, Buffer, 0, AvailableBytes);
                        }
                        else
                        {
                            throw new Exception("Ошибка: " + AvailableBytes.ToString() + " + " + BufferStart.ToString() + " > " + Buffer.Length.ToString());
                        }
                    }
                    BufferStart = 0;
                    BufferEnd = AvailableBytes;
                }

                if (ReadIntoBuffer(ReadChunkSize) == 0)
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
