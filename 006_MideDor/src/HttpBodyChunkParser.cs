using System.Text;
using System.Threading;

using Basic.Data;
using Basic.Parsing.TransportLevel;

using IncomingBorder = Basic.Parsing.TransportLevel.Pattern.IncomingBorder;

/// <summary>
/// Splits a buffered HTTP stream into body chunks. Each chunk is taken only after a header block
/// ending in an empty line has been seen with a Content-Type, and that type is kept for the caller.
/// </summary>
public class HttpBodyChunkParser : ChunkReader3
{
    private bool _waitHeaderEnd = false;
    private string _contentType;

    public override ParserType ParserType
    {
        get { return ParserType.HttpBody; }
    }

    public HttpBodyChunkParser()
    {
        this._waitHeaderEnd = false;
        this._contentType = null;
    }

    /// <summary>
    ///  ищет \r\n\r\n
    /// </summary>
    private bool WaitForHeaderEnd()
    {
        bool found = false;
        int prev = readPosition;
        int i;
        for (i = prev + 1; !found && i < bufferLength; i++)
        {
            // prev always trails i by one byte, so this matches a CR immediately followed by LF.
            if (buffer[prev] == '\r' && buffer[i] == '\n')
            {
                string line = Encoding.ASCII.GetString(buffer, readPosition, prev - readPosition);
                readPosition = i + 1;  // за конец бяем \r\n
                line.ToLower();
                if (line.StartsWith("content-type", System.StringComparison.OrdinalIgnoreCase))
                {
                    var parts = line.Split(new char[] { ':' });
                    if (parts.Length > 1)
                        this._contentType = parts[1].Trim();
                }
                // The empty line means the header block is over; without a Content-Type it is
                // skipped and the scan goes on.
                if (line == "" && this._contentType != null)
                    found = true;
            }
            prev = i;
        }
        if (found)
        {
            // The loop increments i once more after the match, so i - 2 points at the final LF.
            // The body boundary search then starts from there.
            readPosition = i - 2;
            remaining = bufferLength - readPosition;
        }
        return found;
    }

    public ByteDataChunk Read(CancellationToken ct)
    {
        bool incompleteChunk = false;
        // Cleared per call, so ContentType only reflects headers parsed during this Read.
        this._contentType = null;
        while (!ct.IsCancellationRequested)
        {
            // начала маркера границы
            if (remaining > remainingThreshold && this._waitHeaderEnd)
            {
                if (searchingEnd)
                {
                    startIndex = ByteSearch.IndexOf2(buffer, startPattern, readPosition, remaining);
                    if (startIndex == -1)
                    {
                        // Keeps the last startPattern.Length bytes for the next search, so a
                        // pattern split across two appends is still found.
                        readPosition = bufferLength - startPattern.Length;
                        remaining = bufferLength - readPosition;
                    }
                    else
                    {
                        // The pattern ends exactly at the buffer end. It is moved to offset 0 so
                        // the next append continues right after it and startIndex stays valid.
                        if (startIndex + startPattern.Length == bufferLength)
                        {
                            // переносим данные в начало буфера чтобы не начинать чтение сначала
                            System.Buffer.BlockCopy(buffer, startIndex, buffer, 0, startPattern.Length);
                            startIndex = 0;
                            bufferLength = startPattern.Length;
                        }

                        readPosition = startIndex + startPattern.Length;
                        remaining = bufferLength - readPosition;
                        searchingEnd = false;
                        searchingStart = true;
                        continue;
                    }
                }

                if (searchingStart)
                {
                    endIndex = ByteSearch.IndexOf2(buffer, endPattern, readPosition, remaining);
                    if (endIndex == -1)
                    {
                        // продолжаем чтение
                        readPosition = bufferLength - endPattern.Length;
                        remaining = bufferLength - readPosition;
                        incompleteChunk = true; // указывает что в предыдущий раз был неполный фрагмент
                    }
                    else
                    {
                        readPosition = endIndex;
                        remaining = bufferLength - readPosition;
                        searchingEnd = true;
                        searchingStart = false;
                        // выделение данных

                        switch (chunkBorder)
                        {
                            case IncomingBorder.Full:
                                {
                                    int length = endIndex - (startIndex + startPattern.Length);
                                    currentChunk.BeginOffset = startIndex + startPattern.Length;
                                    currentChunk.Length = length;
                                }
                                break;
                            case IncomingBorder.ContentStart:
                                {
                                    int length = endIndex - startIndex;
                                    currentChunk.BeginOffset = startIndex;
                                    currentChunk.Length = length;
                                }
                                break;
                            case IncomingBorder.ContentEnd:
                                {
                                    int length = endIndex + endPattern.Length - (startIndex + startPattern.Length);
                                    currentChunk.BeginOffset = startIndex + startPattern.Length;
                                    currentChunk.Length = length;
                                }
                                break;
                            case IncomingBorder.BordersOnly:
                                {
                                    int length = endIndex + endPattern.Length - startIndex;
                                    currentChunk.BeginOffset = startIndex;
                                    currentChunk.Length = length;
                                }
                                break;
                            default:
                                break;
                        }

                        startIndex = endIndex = -1;
                        // Clearing this makes the next Read parse a fresh header block before
                        // looking for the next body.
                        this._waitHeaderEnd = false;
                        break;
                    }
                }
            }

            if (remaining > remainingThreshold && !this._waitHeaderEnd)
            {
                this._waitHeaderEnd = this.WaitForHeaderEnd();
            }

            if (remaining <= remainingThreshold || !this._waitHeaderEnd) // нужно заново обнулять и буфер перепополнится
            {
                // Compacts the buffer so the pending chunk begins at 0 and the offsets remain
                // valid after appending more data.
                if (startIndex > 0 && streamOffset - bufferLength < 102400)
                {
                    System.Buffer.BlockCopy(buffer, startIndex, buffer, 0, bufferLength - startIndex);
                    bufferLength -= startIndex;
                    startIndex = 0;
                    // пересчитываем смещения
                    if (incompleteChunk)
                        readPosition = bufferLength - endPattern.Length;
                    else readPosition = startPattern.Length;
                    remaining = bufferLength - readPosition;
                    incompleteChunk = false;
                }

                // With no chunk in progress, unread bytes are shifted to the front and consumed
                // data is dropped.
                if (startIndex == -1 && streamOffset - bufferLength < 102400)
                {
                    System.Buffer.BlockCopy(buffer, readPosition, buffer, 0, bufferLength - readPosition);
                    bufferLength -= readPosition;
                    readPosition = 0;
                    remaining = bufferLength - readPosition;
                }

                // дополняем буфер
                base.Append(102400);
            }
        }
        return currentChunk;
    }

    public string ContentType
    {
        get { return this._contentType; }
    }
}
