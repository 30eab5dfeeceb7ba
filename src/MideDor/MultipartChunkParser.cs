using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace MideDor
{
    /// <summary>
    /// Splits a multipart HTTP stream into payloads using a circular buffer. _readIndex is the next
    /// unread byte, _writeIndex the end of written data, and _wrapIndex the end of valid data
    /// before writing restarted at 0, or 0 when no wrap is pending.
    /// </summary>
    public class MultipartChunkParser
    {
        Stream _stream;
        Dictionary<string, string> _headers;
        int _readIndex;
        bool _headerFound;

        byte[] _frame;

        string _boundary;

        /// <summary>
        /// Writes start only at or below this offset, but a single read may add up to BufferLimit
        /// bytes; the backing array is twice this size so that such a read always fits.
        /// </summary>
        const int BufferLimit = 600000; //размер буфера приема в байтах
        byte[] _buffer;
        int _writeIndex; //указывает на последний записанный в буфер байт
        int _wrapIndex; //если буфер заполняется, то переставляем указатель в начало. Поэтому если закончились данные, то надо тоже переставить указатель 


        public MultipartChunkParser(Stream stream, string DataType)
        {
            _stream = stream;
            _headers = new Dictionary<string, string>(); // name-value pair
            _headerFound = false;
            _frame = null;
            _boundary = DataType;

            // 1200000 is 2 * BufferLimit. SetContentLength checks against this length, so a
            // payload may be larger than BufferLimit.
            _buffer = new byte[1200000];//размер буфера приема в байтах
        }

        int ReadFromStream() //выполняется чтение, возвращает количество прочитанных байтов
        {
            int startWriteIndex = _writeIndex;
            // Once the write position passes BufferLimit, the next read starts over at the
            // beginning of the array.
            if (startWriteIndex > BufferLimit)
                startWriteIndex = 0;

            int length = BufferLimit;
            // After a wrap, reading in front of the read position may only fill up to _readIndex,
            // which keeps unread bytes from being overwritten. For example, if _readIndex is 0
            // while a wrap is pending, the buffer counts as full.
            if (_wrapIndex > 0 && startWriteIndex <= _readIndex)
                length = _readIndex - startWriteIndex;

            if (length == 0)
                throw new IOException("Buffer is full");

            // A zero-byte read means the stream has ended; ReadChunk then returns null even if a
            // partial frame is still buffered.
            int numberOfBytesRead = _stream.Read(_buffer, startWriteIndex, length);
            if (numberOfBytesRead == 0)
            {
                return 0;
            }
            _writeIndex = startWriteIndex + numberOfBytesRead;

            // Marks where valid data ends so that readers jump back to 0 at this point.
            if (_writeIndex > BufferLimit)
            {
                _wrapIndex = _writeIndex;
            }
            return numberOfBytesRead;
        }

        public byte[] ReadChunk()
        {
            Byte[] frame = null;

            while (frame == null)
            {
                //присланных данных меньше чем размер фрейма => читаем до заполнения фрейма
                if (ReadFromStream() == 0)
                    return null;
                if (!_headerFound)
                    _headerFound = ReadHeaders();

                //пока в буфере достаточно данных для фрейма или (данные начинаются с начала буфера и на конце буфера данных хватает, чтобы закончить фрейм), считываем фреймы
                while (_headerFound && (_writeIndex - _readIndex >= ContentLength || //в буфере достаточно данных для фрейма
                    (_wrapIndex - _readIndex + _writeIndex >= ContentLength && _wrapIndex > _writeIndex)))
                {
                    _frame = new byte[ContentLength];
                    if (_writeIndex - _readIndex >= ContentLength)
                    {
                        //все данные лежат подряд
                        Array.Copy(_buffer, _readIndex,
                            _frame, 0, ContentLength);
                        _readIndex += ContentLength;
                    }
                    else if (_wrapIndex - _readIndex >= ContentLength)
                    {
                        //все данные лежат в конце буфера, до точки переноса
                        Array.Copy(_buffer, _readIndex,
                            _frame, 0, ContentLength);
                        _readIndex += ContentLength;
                    }
                    else
                    {
                        //хвост буфера перезаписался и лежит в начале буфера
                        Array.Copy(_buffer, _readIndex,
                            _frame, 0, _wrapIndex - _readIndex);
                        Array.Copy(_buffer, 0,
                            _frame, _wrapIndex - _readIndex, ContentLength - (_wrapIndex - _readIndex));
                        // The read position continues after the part copied from the start of the
                        // array. For example, with _wrapIndex=700000, _readIndex=699000 and
                        // ContentLength 3000, 1000 bytes come from the tail and 2000 from the
                        // start, leaving _readIndex at 2000.
                        _readIndex = ContentLength - (_wrapIndex - _readIndex);
                        _wrapIndex = 0;
                    }
        
                    // Headers belong to a single part; clearing them here makes the next
                    // ReadHeaders wait for a new length.
                    _headers.Clear();

                    // Several frames may already be in the buffer, so headers are parsed again at
                    // once instead of waiting for another read.
                    _headerFound = ReadHeaders();
                }

                // Only the last frame parsed in this pass is returned; earlier frames from the
                // same pass are overwritten.
                if (_frame != null)
                {
                    frame = _frame;
                    _frame = null;
                }
            }

            return frame;
        }



        /// <summary>
        /// Разбираем строки заголовка фрейма, пока не будет получен content-length
        /// </summary>
        bool ReadHeaders()
        {
            // The scan looks for CR followed by LF, moving in step with previousByteIndex and
            // nextByteIndex, and wraps to 0 at _wrapIndex.
            int previousByteIndex = _readIndex; //позиция предыдущего байта 
            int nextByteIndex = _readIndex + 1;
            if (_wrapIndex > 0 && nextByteIndex >= _wrapIndex)
                nextByteIndex = 0;
            bool eofFound = false;
            while (!eofFound &&
                ((nextByteIndex < _writeIndex && _wrapIndex == 0) ||
                (nextByteIndex < _writeIndex && _writeIndex < _wrapIndex) ||
                (nextByteIndex < _wrapIndex && nextByteIndex > _writeIndex))) 
            {
                if (_buffer[previousByteIndex] == 13 && _buffer[nextByteIndex] == 10)//if CRLF преходим на новую строку
                {
                    //Get the position of the end of the line.
                    string line;
                    // A count of zero or less means the line crosses the wrap point, so it is
                    // rebuilt from the tail and the start of the array.
                    int count = nextByteIndex - _readIndex + 1; //число байт в строке + 2 символа \r\n

                    if (count > 0)
                        line = Encoding.UTF8.GetString(_buffer, _readIndex, count);
                    else
                    {
                        count = _wrapIndex - _readIndex + nextByteIndex + 1;
                        Byte[] bytes_chunk = new byte[count];
                        Array.Copy(_buffer, _readIndex,
                            bytes_chunk, 0, _wrapIndex - _readIndex);
                        Array.Copy(_buffer, 0,
                            bytes_chunk, _wrapIndex - _readIndex, nextByteIndex + 1);
                        _wrapIndex = 0;
                        line = Encoding.UTF8.GetString(bytes_chunk);
                    }

                    //Now move our current byte pointer to the next line since we have what we need
                    _readIndex = nextByteIndex + 1;
                    // When all buffered data has been consumed, every index is reset to 0 so the
                    // next read starts at the beginning of the array.
                    if (_readIndex >= _writeIndex && _readIndex >= _wrapIndex)
                    {
                        _readIndex = 0;
                        _writeIndex = 0;
                        _wrapIndex = 0;
                    }
                    line.ToLower();

                    //Now check to see if the current line starts with the boundary, which indicates a new block
                    if (line.StartsWith(_boundary, StringComparison.OrdinalIgnoreCase))
                    {
                        _headers.Clear(); //remove last block - move to new block
                        // Removes every occurrence of the boundary in the line; a line that held
                        // only the boundary is skipped.
                        line = line.Replace(_boundary, "");
                        if (line == String.Empty)
                            continue;
                    }
                    if (line.StartsWith("--" + _boundary, StringComparison.OrdinalIgnoreCase) && !_boundary.StartsWith("--"))//in some replies there are two '--' in front, so will not hurt to check and remove them
                    {
                        _headers.Clear(); //remove last block - move to new block
                        line = line.Replace("--" + _boundary, "");
                        if (line == String.Empty)
                            continue;
                    }

                    //Check to see if what we got is a content-length header. This tells us how big our frame data is.
                    if (line.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                    {
                        // Takes the first digit run in the line as the length.
                        Match match = Regex.Match(line, @"\d+"); //это и есть размер данных в слое приложения
                        if (match != Match.Empty)
                        {
                            SetContentLength(match.Value);
                        }
                    }
                    if (line.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))//some headers come with "DataLen" instead of "Content-Length"
                    {
                        Match match = Regex.Match(line, @"\d+"); //это и есть размер данных в слое приложения
                        if (match != Match.Empty)
                        {
                            SetContentLength(match.Value);
                        }
                    }

                    if (line.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                    {
                        string[] contentTypeParts = line.Split(new char[] {':'});
                        if (contentTypeParts.Length > 1)
                        {
                            if (_headers.ContainsKey("content-type"))
                                _headers["content-type"] = contentTypeParts[1].Trim();
                            else
                                _headers.Add("content-type", contentTypeParts[1].Trim());

                        }
                    }

                    if (line.StartsWith("date", StringComparison.OrdinalIgnoreCase))
                    {
                        string[] contentTypeParts = line.Split(new char[] {':'});
                        if (contentTypeParts.Length > 1)
                        {
                            if (_headers.ContainsKey("date"))
                                _headers["date"] = contentTypeParts[1].Trim();
                            else
                                _headers.Add("date", contentTypeParts[1].Trim());
                        }
                    }

                    // Parsing of headers stops at the blank separator line once a length is known, so
                    // the payload begins right after that blank line.
                    eofFound = _headers.ContainsKey("content-length") && line == "\r\n";
                }

                //переходим к следующему байту
                previousByteIndex = nextByteIndex;
                nextByteIndex++;
                if (_wrapIndex > 0 && nextByteIndex >= _wrapIndex)
                    nextByteIndex = 0;
            }

            return eofFound;
        }

        /// <summary>
        /// Запоминает размер данных фрейма; размер должен помещаться в буфер приема
        /// </summary>
        void SetContentLength(string value)
        {
            int length;
            // Digits only, with no sign. Values that do not fit in an int, or that exceed the
            // array length, throw an exception rather than being truncated.
            if (!int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out length) || length > _buffer.Length)
                throw new IOException("Invalid content length: " + value);
            _headers["content-length"] = length.ToString(CultureInfo.InvariantCulture);
        }

        #region Public Properties

        /// <summary>Content length as specified by the "content-length" header field.</summary>
        public int ContentLength
        {
            get
            {
                if (_headers.ContainsKey("content-length"))
                    return Convert.ToInt32(_headers["content-length"]);
                else
                    return 0;
            }
        }

        /// <summary>Content type as specified by the "content-type" header field.</summary>
        public String ContentType
        {
            get
            {
                if (_headers.ContainsKey("content-type"))
                    return _headers["content-type"];
                else
                    return String.Empty;
            }
        }

        #endregion
    }

}
