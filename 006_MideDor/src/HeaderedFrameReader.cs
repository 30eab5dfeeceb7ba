/*
 * Splits a stream of header-prefixed frames into frames. Header lines up to a blank line are
 * parsed for a byte count and a content type, and then exactly that many body bytes are returned
 * as the frame. ReadBuffer drives the loop, calling BoundarySearch to parse headers and ReadChunk
 * for more data, and it compacts the buffer when free space falls below one chunk.
 * _searchingForHeader set to true means a header has been parsed and its body is awaited.
 * FrameLength and ContentType expose the values taken from the last header.
 */
using System.IO;
using System.Text.RegularExpressions;

/// <summary> Класс парсит входной поток MJPEG-видеокамеры в кадры </summary>
public class HeaderedFrameReader : FrameStreamReader
{
    #region Constructors (1)

    /// <summary> Конструктор класса HeaderedFrameReader </summary>
    public HeaderedFrameReader(Stream inputStream)
        : base(inputStream)
    {
        minimumScanLength = "Content-Length".Length;
        _searchingForHeader = false;
        _nextFrameSize = -1;
        _imageType = string.Empty;
    }

    #endregion Constructors

    #region Methods (3)

    // Private Methods (2)

    /// <summary> Метод ищет boundary в буффере начиная с указанной позиции </summary>
    private bool BoundarySearch()
    {
        bool boundaryFound = false;

        // searchCursor and cursorEnd walk adjacent byte pairs looking for CR LF, and startLine
        // marks where the current line begins.
        int searchCursor = readPosition;
        int startLine = searchCursor;
        int cursorEnd = searchCursor + 1;
        for (; !boundaryFound && cursorEnd < bufferEnd; cursorEnd++)
        {
            if (buffer[searchCursor] == (byte)'\r' && buffer[cursorEnd] == (byte)'\n')
            {
                string line = System.Text.Encoding.ASCII.GetString(buffer, startLine, searchCursor - startLine);
                startLine = cursorEnd + 1;

                line.ToLower();
                if (line.StartsWith("content-length", System.StringComparison.OrdinalIgnoreCase))
                {
                    // The first run of digits is taken as the size, so "Content-Length: 1234"
                    // yields 1234.
                    Match m = Regex.Match(line, @"\d+");
                    if (m != Match.Empty)
                        _nextFrameSize = int.Parse(m.Value);
                }
                if (line.StartsWith("DataLen", System.StringComparison.OrdinalIgnoreCase))
                {
                    Match m = Regex.Match(line, @"\d+");
                    if (m != Match.Empty)
                        _nextFrameSize = int.Parse(m.Value);
                }
                if (line.StartsWith("content-type", System.StringComparison.OrdinalIgnoreCase))
                {
                    string[] parts = line.Split(':');
                    if (parts.Length > 1)
                        _imageType = parts[1].Trim();
                }
                // Only a blank line seen after a positive size ends the header; a blank line
                // before any size lets scanning continue.
                boundaryFound = line == string.Empty && _nextFrameSize > 0;
            }
            searchCursor = cursorEnd;
        }

        if (boundaryFound)
        {
            // The loop increments cursorEnd once more after the match, so it points at the byte
            // after the blank line's LF, which is the first body byte.
            readPosition = cursorEnd;
            pendingBytes = bufferEnd - readPosition;
        }
        else
            _nextFrameSize = -1;
        return boundaryFound;
    }

    /// <summary> Возвращает следующий кадр, извлечённый из входного потока </summary>
    public override byte[] ReadBuffer()
    {
        byte[] frame = null;
        // Size and type are reset on every call, so a header must be parsed anew for each frame.
        _nextFrameSize = -1;
        _imageType = string.Empty;

        while (frame == null)
        {
            if (pendingBytes >= _nextFrameSize && _searchingForHeader)
            {
                frame = new byte[_nextFrameSize];
                System.Buffer.BlockCopy(buffer, readPosition, frame, 0, _nextFrameSize);
                readPosition += _nextFrameSize;
                pendingBytes = bufferEnd - readPosition;
                _searchingForHeader = false;

                return frame;
            }

            if (pendingBytes > minimumScanLength && !_searchingForHeader)
                _searchingForHeader = BoundarySearch();

            if (!_searchingForHeader || pendingBytes < _nextFrameSize)
            {
                if (bufferCapacity - bufferEnd < ReadChunkSize)
                {
                    // The unparsed tail is moved to offset 0, after which readPosition and
                    // bufferEnd describe only those pending bytes.
                    if (pendingBytes != 0 && readPosition != 0)
                    {
                        if (pendingBytes + readPosition <= buffer.Length)
                            System.Buffer.BlockCopy(buffer, readPosition, buffer, 0, pendingBytes);
                        else
                            throw new System.Exception("Ошибка: " + pendingBytes.ToString() + " + " + readPosition.ToString() + " > " + buffer.Length.ToString());
                    }
                    readPosition = 0;
                    bufferEnd = pendingBytes;
                }

                // A read of zero bytes means the stream has ended, and null is returned.
                if (ReadChunk(ReadChunkSize) == 0)
                    return null;
            }
        }
        return frame;
    }

    private bool _searchingForHeader;
    private int _nextFrameSize;
    private string _imageType;

    public int FrameLength
    {
        get { return _nextFrameSize; }
    }

    public string ContentType
    {
        get { return _imageType; }
    }

    #endregion Methods
}
