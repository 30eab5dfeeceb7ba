/*
 * Cuts one body part at a time out of a buffered HTTP stream. Each Read first scans header lines
 * until it finds a blank line that follows a Content-Type header. It then searches for the start
 * border and afterwards the finish border, both inherited from PatternParser2, and sets
 * DataChunk's offset and length from the border mode. Between passes it compacts the buffer and
 * calls ReadFromStream for more bytes, while the _first and _part flags and the saved indexes
 * carry a half-found part over into the next buffer fill.
 */
using System.Text;
using System.Threading;

using Basic.Data;
using Basic.Parsing.TransportLevel;

using IncomingBorder = Basic.Parsing.TransportLevel.Pattern.IncomingBorder;

public class HttpBodyChunkParser : PatternParser2
{
    /// <summary>
    /// True means the header block of the current part has been parsed and the borders are being
    /// searched; it is cleared once a part is cut out.
    /// </summary>
    private bool _waitHeaderEnd = false;
    private string _contentType;

    public override ParserType ParserType
    {
        get { return ParserType.HttpPayloadParser; }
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
        // prev trails i by one byte, so each "\r\n" pair ends a line; the line text runs from
        // StartOffset up to the '\r'.
        int prev = StartOffset;
        int i;
        for (i = prev + 1; !found && i < DataEnd; i++)
        {
            if (Buffer[prev] == '\r' && Buffer[i] == '\n')
            {
                string line = Encoding.ASCII.GetString(Buffer, StartOffset, prev - StartOffset);
                StartOffset = i + 1;  // за конец бяем \r\n
                line.ToLower();
                if (line.StartsWith("content-type", System.StringComparison.OrdinalIgnoreCase))
                {
                    var parts = line.Split(new char[] { ':' });
                    if (parts.Length > 1)
                        this._contentType = parts[1].Trim();
                }
                // Blank lines before any Content-Type are passed over; the header ends only at a
                // blank line seen after one.
                if (line == "" && this._contentType != null)
                    found = true;
            }
            prev = i;
        }
        if (found)
        {
            // Here i is one past the blank line's '\n', so StartOffset lands on its '\r' and the
            // border search starts there.
            StartOffset = i - 2;
            dataRecievedCount = DataEnd - StartOffset;
        }
        return found;
    }

    public ByteDataChunk Read(CancellationToken ct)
    {
        bool incompleteChunk = false;
        // Cleared on every call, so each part needs its own Content-Type header before its body is
        // searched.
        this._contentType = null;
        while (!ct.IsCancellationRequested)
        {
            // начала маркера границы
            if (dataRecievedCount > RequiredLength && this._waitHeaderEnd)
            {
                if (_first)
                {
                    _firstindex = ByteSearch.IndexOf2(Buffer, _startBorder, StartOffset, dataRecievedCount);
                    if (_firstindex == -1)
                    {
                        // Keeps the last _startBorder.Length bytes for the next search, so a
                        // pattern split across two appends is still found.
                        StartOffset = DataEnd - _startBorder.Length;
                        dataRecievedCount = DataEnd - StartOffset;
                    }
                    else
                    {
                        // The pattern ends exactly at the buffer end. It is moved to offset 0 so
                        // the next append continues right after it and _firstindex stays valid.
                        if (_firstindex + _startBorder.Length == DataEnd)
                        {
                            // переносим данные в начало буфера чтобы не начинать чтение сначала
                            System.Buffer.BlockCopy(Buffer, _firstindex, Buffer, 0, _startBorder.Length);
                            _firstindex = 0;
                            DataEnd = _startBorder.Length;
                        }

                        StartOffset = _firstindex + _startBorder.Length;
                        dataRecievedCount = DataEnd - StartOffset;
                        _first = false;
                        _part = true;
                        continue;
                    }
                }

                if (_part)
                {
                    _lastindex = ByteSearch.IndexOf2(Buffer, _finishBorder, StartOffset, dataRecievedCount);
                    if (_lastindex == -1)
                    {
                        // продолжаем чтение
                        StartOffset = DataEnd - _finishBorder.Length;
                        dataRecievedCount = DataEnd - StartOffset;
                        incompleteChunk = true; // указывает что в предыдущий раз был неполный фрагмент
                    }
                    else
                    {
                        // StartOffset stays on the finish border rather than after it, so the next
                        // header scan begins at that border.
                        StartOffset = _lastindex;
                        dataRecievedCount = DataEnd - StartOffset;
                        _first = true;
                        _part = false;
                        // выделение данных

                        switch (_border)
                        {
                            // With _firstindex 10, a 2-byte start border and _lastindex 50,
                            // NoBorders gives offset 12 and length 38. Both, with a 4-byte finish
                            // border, gives offset 10 and length 44.
                            case IncomingBorder.NoBorders:
                                {
                                    int length = _lastindex - (_firstindex + _startBorder.Length);
                                    DataChunk.BeginOffset = _firstindex + _startBorder.Length;
                                    DataChunk.Length = length;
                                }
                                break;
                            case IncomingBorder.First:
                                {
                                    int length = _lastindex - _firstindex;
                                    DataChunk.BeginOffset = _firstindex;
                                    DataChunk.Length = length;
                                }
                                break;
                            case IncomingBorder.Last:
                                {
                                    int length = _lastindex + _finishBorder.Length - (_firstindex + _startBorder.Length);
                                    DataChunk.BeginOffset = _firstindex + _startBorder.Length;
                                    DataChunk.Length = length;
                                }
                                break;
                            case IncomingBorder.Both:
                                {
                                    int length = _lastindex + _finishBorder.Length - _firstindex;
                                    DataChunk.BeginOffset = _firstindex;
                                    DataChunk.Length = length;
                                }
                                break;
                            default:
                                break;
                        }

                        _firstindex = _lastindex = -1;
                        this._waitHeaderEnd = false;
                        // Leaves the loop at once, so each call returns at most one part.
                        break;
                    }
                }
            }

            if (dataRecievedCount > RequiredLength && !this._waitHeaderEnd)
            {
                this._waitHeaderEnd = this.WaitForHeaderEnd();
            }

            if (dataRecievedCount <= RequiredLength || !this._waitHeaderEnd) // нужно заново обнулять и буфер перепополнится
            {
                // Free space below the 102400 bytes that ReadFromStream asks for triggers
                // compaction, which shifts the pending part from _firstindex to the buffer start.
                // StartOffset then resumes the finish search near the end if a part was
                // incomplete, or else starts right after the start border.
                if (_firstindex > 0 && BufferCapacity - DataEnd < 102400)
                {
                    System.Buffer.BlockCopy(Buffer, _firstindex, Buffer, 0, DataEnd - _firstindex);
                    DataEnd -= _firstindex;
                    _firstindex = 0;
                    // пересчитываем смещения
                    if (incompleteChunk)
                        StartOffset = DataEnd - _finishBorder.Length;
                    else StartOffset = _startBorder.Length;
                    dataRecievedCount = DataEnd - StartOffset;
                    incompleteChunk = false;
                }

                // With no part pending, everything before StartOffset is dropped instead.
                if (_firstindex == -1 && BufferCapacity - DataEnd < 102400)
                {
                    System.Buffer.BlockCopy(Buffer, StartOffset, Buffer, 0, DataEnd - StartOffset);
                    DataEnd -= StartOffset;
                    StartOffset = 0;
                    dataRecievedCount = DataEnd - StartOffset;
                }

                // дополняем буфер
                base.ReadFromStream(102400);
            }
        }
        // DataChunk offsets point into Buffer, which the next Read may shift or overwrite, so a
        // chunk must be used before Read is called again. After cancellation the offsets are not
        // updated.
        return DataChunk;
    }

    /// <summary>
    /// Holds the Content-Type of the part found by the latest Read, or null while none has been
    /// parsed.
    /// </summary>
    public string ContentType
    {
        get { return this._contentType; }
    }
}
