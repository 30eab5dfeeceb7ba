/*
 * Splits a byte stream into frames, each made of CRLF-terminated header lines, a blank line and a
 * body sized by a Content-Length or DataLen header. ReadNextChunk refills the inherited buffer and
 * calls tryParseHeaders until the header block is complete. It then copies exactly that many body
 * bytes into a new array and keeps any later bytes for the next call. Only the content type is
 * cleared per call, so Timestamp, BinaryTimestamp and CodecInitData keep their last seen value
 * when a frame lacks that header.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor;
using Common.OutdatedCommon;


internal class MediaFrameReader : BufferedChunkReader
{
    public MediaFrameReader(Stream c)
      : base(c)
    { _headersCompleted = false; _contentLen = -1; _contentType = string.Empty; }

    String _contentType;
    public string ContentType { get { return _contentType; } }

    /// <summary>
    /// Returns the next frame body, or null when ReadResult returns 0 after a refill; a partial
    /// frame still in the buffer is then not returned.
    /// </summary>
    public override ReusableArray<byte> ReadNextChunk()
    {
        ReusableArray<byte> res = null;
        // The refill size starts at 100 KB and doubles after each refill that grew the buffer.
        // Doubling stops once it reaches 50 MB, since 100 KB doubled nine times is exactly 50 MB.
        int blockSize = 1024 * 100;
        _contentLen = -1;
        _contentType = string.Empty;
        while (res == null)
        {
            // Only reached once a header block is parsed. _dataLen then counts the bytes after the
            // blank line, so the body is complete once it covers _contentLen.
            if (_dataLen >= _contentLen && this._headersCompleted)
            {
                res = new ReusableArray<byte>(new byte[_contentLen]);
                Buffer.BlockCopy(_buffer, _dataStart, res.Data, res.Offset, _contentLen);
                _dataStart = _dataStart + _contentLen;
                _dataLen = this._bufferDataLen - this._dataStart;
                this._headersCompleted = false;
                return res;
            }
            if (_dataLen > _sTrStart && _headersCompleted == false)
            {
                _headersCompleted = tryParseHeaders();
            }
            if (_headersCompleted == false || _dataLen < _contentLen)
            {
                // When less than one block of free space remains, unread bytes are moved to the
                // buffer start before reading more, so consumed frames at the front do not force
                // the buffer to grow.
                if (_bufferSize - _bufferDataLen < blockSize)
                {
                    // если свободного места в буфере осталось меньше размера одного блока данных 
                    // , то перемещаем данные в начало буфера
                    if (_dataLen != 0 && _dataStart != 0)
                    {
                        if (_dataLen + _dataStart <= _buffer.Length)
                        {
                            Buffer.BlockCopy(_buffer, _dataStart, _buffer, 0, _dataLen);
                        }
                        else
                        {
                            throw new Exception("Ошибка: " + _dataLen + " + " + _dataStart.ToString() + " > " + _buffer.Length.ToString());
                        }
                    }

                    _dataStart = 0;
                    _bufferDataLen = _dataLen;
                }
                var resized = TryReadBuffer(blockSize);
                if (ReadResult(blockSize) == 0)
                    return null;
                if (resized && blockSize < 1024 * 1024 * 50)
                    blockSize = blockSize * 2;
            }
        }
        return res;
    }

    /// <summary>
    /// Scans from _dataStart for CR followed by LF, decodes each line as ASCII and records known
    /// headers by case-insensitive prefix. It returns true once an empty line follows a positive
    /// length. On failure _dataStart stays put, so the next attempt rescans the whole header block
    /// with more data.
    /// </summary>
    private bool tryParseHeaders()
    {
        var heders = false;
        int iStart = _dataStart;
        int lineStart = _dataStart;
        int iChar = _dataStart + 1;
        while (heders == false && iChar < _bufferDataLen)
        {
            if (_buffer[iStart] == 13 && _buffer[iChar] == 10)
            {
                var sTr = Encoding.ASCII.GetString(_buffer, lineStart, iStart - lineStart);
                lineStart = iChar + 1;
                if (sTr.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
                    var match = contentLengthMatch.Match(sTr);
                    if (match != Match.Empty)
                    {
                        // Content-Length and DataLen both set the length; if both appear, the
                        // later line wins.
                        _contentLen = int.Parse(match.Value);
                    }
                }

                if (sTr.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                {
                    var match = contentLengthMatch.Match(sTr);
                    if (match != Match.Empty)
                    {
                        _contentLen = int.Parse(match.Value);
                    }
                }

                if (sTr.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the text between the first and second colon is kept, so "Content-Type:
                    // video, h264, I-frame" gives "video, h264, I-frame", but a value that
                    // contains a colon is cut at it.
                    var content = sTr.Split(new[] { ':' });
                    if (content.Length > 1)
                    {
                        _contentType = content[1].Trim();
                    }
                }
                if (sTr.StartsWith("timestamp", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        var match = TimestampMatch.Match(sTr);
                        _timestamp = match.ToString();
                    }
                    catch (Exception e)
                    {
                        LoggerFactory.LogErrorWithMessage(e, "main parser kdfdfk");
                    }

                }
                if (sTr.StartsWith("BinaryTimestamp", StringComparison.OrdinalIgnoreCase))
                {
                    var ts = sTr.Split(new[] { ':' });
                    if (ts.Length > 1)
                    {
                        _bts = ts[1].Trim();
                    }
                }
                if (sTr.StartsWith("CodecInitData", StringComparison.OrdinalIgnoreCase))
                {
                    var ts = sTr.Split(new[] { ':' });
                    if (ts.Length > 1)
                    {
                        var base64 = ts[1].Trim();
                        _codecInitData = Convert.FromBase64String(base64);
                    }
                }
                // An empty line alone does not end the headers. Without a positive length the scan
                // goes on, so a frame with a zero or missing length never completes.
                heders = sTr == "" && _contentLen > 0;
            }
            iStart = iChar;
            iChar++;
        }
        if (heders)
        {
            _dataStart = iChar;
            _dataLen = this._bufferDataLen - this._dataStart;
        }
        else
            _contentLen = -1;
        return heders;
    }

    String _timestamp;
    public string Timestamp
    {
        get
        {
            return _timestamp;
        }
    }

    String _bts;
    public string BinaryTimestamp
    {
        get
        {
            return _bts;
        }
    }

    int _contentLen;

    bool _headersCompleted;

    private byte[] _codecInitData;
    public byte[] CodecInitData { get { return _codecInitData; } }
}
