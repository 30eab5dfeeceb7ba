/*
 * Reads one HTTP message part at a time from the shared buffer of TransportParserBase, finding the
 * header block and the body either by a declared Content-Length or by a multipart boundary.
 * InitializeParameters picks the mode and the boundary from a ParserConfigurationStore or from the
 * request's Content-Type entry. ReadChunk then sends control to a mode routine, which sets the
 * base class's first and last search patterns, reads the header bytes and parses them into a
 * lowercased dictionary. It then leaves _resultChunk over the body. The header dictionary, char
 * buffer and line chunk are reused on every call, so InitializeParameters must run before the
 * first ReadChunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic;
using Basic.Data;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Protocols.Http;

public class HttpMultipartParser : TransportParserBase {
    /// <summary>
    /// Starting size of the decode buffer; EnumerateCharDataChunks swaps in a larger array when a
    /// header block decodes to more characters.
    /// </summary>
    private const int CharBufferSize = 512;

    /// <summary>
    /// These static patterns are shared by all instances: _emptyChunk is the first pattern in
    /// length mode, _headerTerminator ends a header block, and the last three are byte pairs
    /// checked at the end of a body by RemoveLastBoundaryAndTwoBytes.
    /// </summary>
    private static readonly ByteDataChunk _emptyChunk;
    private static readonly ByteDataChunk _headerTerminator;
    private static readonly byte[] _crLf;
    private static readonly byte[] _doubleE;
    private static readonly byte[] _doubleDash;

    private char[] _charBuffer;
    private HttpParserMode _parserMode;
    private ByteDataChunk _boundary;
    /// <summary>
    /// Scratch space for trailing byte pairs cut from a body; it is filled from index 99 downward.
    /// </summary>
    private readonly byte[] _edgeBuffer;
    private readonly Regex _boundaryRegex;
    /// <summary>
    /// One reusable view over _charBuffer is yielded for every header line, so each yielded line is
    /// valid only until the iterator moves on.
    /// </summary>
    private CharDataChunk _lineChunk;
    /// <summary>
    /// Counts trims done since InitializeParameters; RunCustomParseCycle trims only while it is
    /// below 3.
    /// </summary>
    private int _boundaryRemovalCount;
    private Dictionary<string, string> _headers;
    private string _contentType;
    private ParserConfigurationStore _httpParameters;
    private Dictionary<string, string> _requestHeaders;

    static HttpMultipartParser() {
        _emptyChunk = new ByteDataChunk(new byte[0]);
        _headerTerminator = new ByteDataChunk(new byte[] { 13, 10, 13, 10 });
        _crLf = new byte[] { 13, 10 };
        _doubleE = new byte[] { 69, 69 };
        _doubleDash = new byte[] { 45, 45 };
    }

    public HttpMultipartParser() {
        _edgeBuffer = new byte[EdgeBufferSize];
        // The lookbehind keeps everything after "boundary=" (spaces allowed around the equals
        // sign) up to the end of the line. For "multipart/form-data; boundary=abc" the match is
        // "abc", and any later parameters on the same line are kept as well.
        _boundaryRegex = new Regex("(?<=boundary\\s*=\\s*).+", RegexOptions.Compiled);
        _headers = new Dictionary<string, string>();
        _charBuffer = new char[CharBufferSize];
    }

    public override ParserType ParserKind {
        get { return ParserType.HttpPayloadParser; }
    }

    public Dictionary<string, string> Headers {
        get { return _headers; }
    }

    public string ContentType {
        get { return _contentType; }
        protected set { _contentType = value; }
    }

    /// <summary>
    /// State is reset only when parameters is a ParserConfigurationStore; otherwise the previous
    /// boundary and mode stay. The boundary comes first from ParserSettings.Payload and then from
    /// the request's Content-Type entry.
    /// </summary>
    public override void InitializeParameters(ParserParameters parameters) {
        _isFinished = false;
        base.InitializeParameters(parameters);
        _httpParameters = parameters as ParserConfigurationStore;
        if (_httpParameters != null) {
            _boundaryRemovalCount = 0;
            _boundary = null;
            _lineChunk = new CharDataChunk(_charBuffer, 0, 0);
            _incomingBorder = IncomingBorder.NoBorders;
            _requestHeaders = _httpParameters.Entries;
            _parserMode = HttpParserMode.Auto;

            if (_httpParameters.ParserSettings != null) {
                _parserMode = _httpParameters.ParserSettings.ParserMode;
                if (_httpParameters.ParserSettings.Payload != null) {
                    _boundary =
                        new ByteDataChunk(_httpParameters.ParserSettings.Payload);
                }
            }

            if (_boundary == null) {
                _boundary = GetBoundDataChunk();
            }

            // Without a boundary the boundary and auto modes have nothing to search for, so the
            // configured mode is overridden with ContentLength.
            if (_boundary == null) {
                _parserMode = HttpParserMode.ContentLength;
            }
        }
    }

    /// <summary>
    /// The result is the base class's _resultChunk, which each mode routine leaves over the body
    /// bytes of the current part.
    /// </summary>
    public override ByteDataChunk ReadChunk(
        CancellationToken cancellationToken) {
        switch (_parserMode) {
            case HttpParserMode.Auto: {
                    RunInAutoMode(cancellationToken);
                    break;
                }
            case HttpParserMode.ContentLength: {
                    RunInLengthContentMode(cancellationToken);
                    break;
                }
            case HttpParserMode.Boundary: {
                    RunInBoundaryMode(cancellationToken);
                    break;
                }
            default:
                throw new NotSupportedException("Unknown method of method");
        }
        return _resultChunk;
    }

    /// <summary>
    /// The headers are read from the boundary to the header terminator. If they hold a
    /// Content-Length, exactly that many body bytes are taken; otherwise the body runs up to the
    /// next boundary.
    /// </summary>
    private void RunInAutoMode(CancellationToken cancellationToken) {
        ChangeParserProperties(_boundary, _headerTerminator, true, false);
        var tempData = base.ReadChunk(cancellationToken);
        ParseHeaders(tempData);
        string contentLengthString;
        if (_headers.TryGetValue(ContentLengthKey, out contentLengthString)) {
            ChangeParserLength(contentLengthString);
            return;
        }
        RunCustomParseCycle(cancellationToken);
    }

    /// <summary>
    /// There is no first pattern, so each pass reads up to the next header terminator. A header
    /// block without Content-Length is skipped, and the loop keeps going until a block has one.
    /// </summary>
    private void RunInLengthContentMode(CancellationToken cancellationToken) {
        ChangeParserProperties(_emptyChunk, _headerTerminator, false, true);

        bool normalBreak = false;

        while (!normalBreak) {
            // The next search starts where the previous block ended, so a block that was skipped
            // is not scanned again.
            _searchStartOffset = _readOffset;

            var tempData = base.ReadChunk(cancellationToken);
            ParseHeaders(tempData);
            string contentLengthString;
            if (_headers.TryGetValue(ContentLengthKey, out contentLengthString)) {
                ChangeParserLength(contentLengthString);
                normalBreak = true;
                continue;
            }
            // Steps past the terminator just found; without this step the next pass would match
            // the same terminator again.
            _readOffset += _headerTerminator.Length;
        }
    }

    private void RunInBoundaryMode(CancellationToken cancellationToken) {
        ChangeParserProperties(_boundary, _headerTerminator, true, false);

        var tempData = base.ReadChunk(cancellationToken);
        ParseHeaders(tempData);
        RunCustomParseCycle(cancellationToken);
    }

    /// <summary>
    /// Keys and values come out lowercased, because EnumerateCharDataChunks lowercases the
    /// characters. A header name that repeats makes Dictionary.Add throw. ContentType becomes an
    /// empty string when there is no such header.
    /// </summary>
    private void ParseHeaders(ByteDataChunk data) {
        _headers.Clear();
        foreach (CharDataChunk chunkOfChunks in EnumerateCharDataChunks(data.Buffer, data.BeginOffset, data.Length)) {
            string key, value;
            if (TryCoupleKeyWithValue(chunkOfChunks, out key, out value)) {
                _headers.Add(key, value);
            }
        }

        if (!_headers.TryGetValue(ContentTypeKey, out _contentType)) {
            _contentType = String.Empty;
        }
    }

    private void RunCustomParseCycle(CancellationToken cancellationToken) {
        // Swaps the patterns so that the body runs from the end of the header terminator to the
        // next boundary.
        ChangeParserProperties(_headerTerminator, _boundary, true, false);

        base.ReadChunk(cancellationToken);

        if (_boundaryRemovalCount < 3) {
            RemoveLastBoundaryAndTwoBytes();
        }
    }

    /// <summary>
    /// Skips the pattern just matched, which is the header terminator in both callers. The check
    /// against _bufferSize means the whole body can fit in the buffer at once.
    /// </summary>
    private void ChangeParserLength(string contentLengthString) {
        _readOffset += _lastPattern.Length;
        _availableLength = _dataEnd - _readOffset;

        int contentLength = ConvertHelper.StringToInt(contentLengthString, 0);
        if (contentLength < 0 || contentLength > _bufferSize) {
            throw new ParsingException("Content-Length value is out of range");
        }
        while (_availableLength < contentLength) {
            // Compacts when the free tail is smaller than one read block. For example, with
            // _bufferSize 1000, _dataEnd 950 and _readBlockSize 100, only 50 bytes are free, so
            // the unread bytes are moved to index 0 first.
            if (_bufferSize - _dataEnd < _readBlockSize) {
                // It is necessary to shift a tail in the beginning of buffer
                Array.Copy(_buffer, _readOffset, _buffer, 0, _availableLength);
                _readOffset = 0;
                _dataEnd = _availableLength;

            }
            ReadMoreData(_readBlockSize);
        }

        // The result points into _buffer itself, and the read position moves past the body so that
        // the next call starts at the following part.
        _resultChunk.BeginOffset = _readOffset;
        _resultChunk.Length = contentLength;
        _readOffset = _readOffset + contentLength;
        _availableLength = _dataEnd - _readOffset;

    }

    /// <summary>
    /// Walks backward from the end of _resultChunk two bytes at a time while the last pair matches
    /// one of the three static pairs, copying each pair into _edgeBuffer. It stops at the first
    /// pair that matches none of them. The cut bytes are then joined to the boundary through
    /// Concat, the result is shortened, and _readOffset moves back so those bytes are read again
    /// with the next boundary. For example, one matching pair followed by a non-matching pair
    /// leaves before at 97, which gives an edge offset of 98 and a length of 2.
    /// </summary>
    private void RemoveLastBoundaryAndTwoBytes() {
        bool normalBreak = false;

        ByteDataChunk edge = new ByteDataChunk(_edgeBuffer);

        int before = 100 - 1;
        int count = _resultChunk.Length - 1;

        while (!normalBreak && (before >= 1 && count >= 1)) {
            var isDoubleE = _resultChunk[count] == _doubleE[1] && _resultChunk[count-1] == _doubleE[0];
            var isDoubleDash = _resultChunk[count] == _doubleDash[1] && _resultChunk[count-1] == _doubleDash[0];
            var isCrLf = _resultChunk[count] == _crLf[1] && _resultChunk[count-1] == _crLf[0];

            if (!isDoubleE &&
                !isDoubleDash &&
                !isCrLf) {
                normalBreak = true;
                continue;
            }

            edge[before--] = _resultChunk[count--]; //we read from end to beginning
            edge[before--] = _resultChunk[count--];
        }

        // A value below 99 means at least one pair was moved into the edge buffer.
        if (before < 99) {
            edge.BeginOffset = (before + 1);
            edge.Length = (99 - before);

            _boundary =
                edge.Concat(_boundary);

            _resultChunk.Length =
                _resultChunk.Length - edge.Length;

            _readOffset -= edge.Length;
        }
        ++_boundaryRemovalCount;
    }

    /// <summary>
    /// Sets the base class's search patterns and flags; _maxPatternLength is set to the longer of
    /// the two patterns.
    /// </summary>
    private void ChangeParserProperties(ByteDataChunk firstPattern, ByteDataChunk lastPattern, bool isNeedFindFirst,
        bool isNeedFindLast) {
        _needFindFirst = isNeedFindFirst;
        _needFindLast = isNeedFindLast;

        _firstPattern = firstPattern.Buffer;
        _lastPattern = lastPattern.Buffer;

        _maxPatternLength =
            Math.Max(_firstPattern.Length, _lastPattern.Length);
    }

    /// <summary>
    /// Returns null, after logging, when the request has no Content-Type entry or the regex finds
    /// nothing. Otherwise it returns the ASCII bytes of the matched text exactly as written.
    /// </summary>
    private ByteDataChunk GetBoundDataChunk() {
        if (_requestHeaders == null || !_requestHeaders.ContainsKey(ContentTypeKey)) {
            LogHelper.LogError("There is no Content-Type header", "{87E65799-3DDC-4F8A-BD5C-2BB4A05B6050}");
            return null;
        }

        string boundaryString = _boundaryRegex.Match(_requestHeaders[ContentTypeKey]).Value;
        if (string.IsNullOrEmpty(boundaryString)) {
            LogHelper.LogError("Could not determine the value for the Boundary", "{619A296E-A97E-46BB-B1DA-39D99937E25F}");
            return null;
        }

        return new ByteDataChunk(Encoding.ASCII.GetBytes(boundaryString));
    }

    /// <summary>
    /// Decodes the bytes as ASCII into _charBuffer, growing it when needed, then lowercases each
    /// character in place while scanning for CR or LF. Empty lines are skipped, so CRLF yields one
    /// line. The iterator is lazy, so the lowercasing happens only as far as the caller has
    /// enumerated. For example, "A: b\r\nC: d" yields "a: b" and "c: d".
    /// </summary>
    private IEnumerable<CharDataChunk> EnumerateCharDataChunks(byte[] bufferWithData, int beginOffset,
        int bufferLength) {
        int charCount = Encoding.ASCII.GetCharCount(bufferWithData, beginOffset, bufferLength);
        if (charCount > _charBuffer.Length) {
            _charBuffer = new char[charCount];
            // The line chunk must point at the new array, or the yielded lines would read the old
            // buffer.
            _lineChunk.Buffer = _charBuffer;
        }
        if (
            Encoding.ASCII.GetChars
                (bufferWithData, beginOffset, bufferLength, _charBuffer, 0) !=
            charCount) {
            throw new ParsingException("Could not transform an array of bytes to symbols");
        }

        int begin = 0;
        for (int end = 0; end < charCount; ++end) {
            _charBuffer[end] = Char.ToLower(_charBuffer[end]);
            if (_charBuffer[end] == '\r' || _charBuffer[end] == '\n') {
                int lenght = end - begin;
                if (lenght > 0) {
                    _lineChunk.BeginOffset = begin;
                    _lineChunk.Length = lenght;
                    yield return _lineChunk;
                }
                begin = end + 1;
            }
        }

        // Yields the last line even when it has no line break after it.
        if (begin < charCount) {
            _lineChunk.BeginOffset = begin;
            _lineChunk.Length = charCount - begin;
            yield return _lineChunk;
        }
    }

    /// <summary>
    /// Trims spaces only, not tabs, and returns null when no characters are left.
    /// </summary>
    private string TrimStringAndGetItOrConvertToNull(char[] array, int start, int length) {
        int max = start + length - 1;

        int firstNotWhiteSpacePos = start;
        for (; array[firstNotWhiteSpacePos] == ' '; ++firstNotWhiteSpacePos) { }
        int lastNotWhiteSpacePos = max;
        for (; array[lastNotWhiteSpacePos] == ' '; --lastNotWhiteSpacePos) { }

        int len = lastNotWhiteSpacePos - firstNotWhiteSpacePos + 1;
        if (len <= 0) {
            return null;
        }
        return new string(array, firstNotWhiteSpacePos, len);
    }

    /// <summary>
    /// Splits at the first colon. It returns false when there is no colon, when the colon is at
    /// index 0, when the key is empty, or when nothing follows the colon. For example,
    /// "content-length: 42" gives the key "content-length" and the value "42".
    /// </summary>
    private bool TryCoupleKeyWithValue(CharDataChunk chunkOfChunks, out string key, out string value) {
        key = null;
        value = null;

        int indexOfSeparator = -1;

        for (int i = 0; i < chunkOfChunks.Length; ++i) {
            if (chunkOfChunks[i] == ':') {
                indexOfSeparator = i;
                break;
            }
        }

        if (indexOfSeparator <= 0) {
            return false;
        }

        key = TrimStringAndGetItOrConvertToNull(chunkOfChunks.Buffer, chunkOfChunks.BeginOffset, indexOfSeparator);
        if (key == null) {
            return false;
        }

        indexOfSeparator += 1;

        int resultLength = chunkOfChunks.Length - indexOfSeparator;
        if (resultLength == 0) {
            return false;
        }

        value = TrimStringAndGetItOrConvertToNull(chunkOfChunks.Buffer, chunkOfChunks.BeginOffset + indexOfSeparator,
                                                  resultLength);
        if (value == null) {
            value = String.Empty;
        }
        return true;
    }
}
