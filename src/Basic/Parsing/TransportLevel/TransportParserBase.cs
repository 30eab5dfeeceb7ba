using System;
using System.IO;
using System.Threading;
using Basic.Data;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Pattern;

namespace Basic.Parsing.TransportLevel
{
    /// <summary>
    /// Reads a stream into one buffer and cuts chunks out of it between a first and a last byte pattern. The
    /// unread data lies between _readOffset and _dataEnd; after a chunk, _readOffset stands at the start of the
    /// last pattern, which is left for the next read.
    /// </summary>
    public abstract class TransportParserBase : IParser
    {
        /// <summary>Room a parser keeps for the pattern bytes it takes off the end of a chunk.</summary>
        protected const int EdgeBufferSize = 100;

        /// <summary>Header names, lower case as the parsers keep them.</summary>
        protected const string ContentLengthKey = "content-length";
        protected const string ContentTypeKey = "content-type";

        protected Stream _inputStream;

        protected byte[] _buffer;
        protected int _bufferSize = 4194304;
        protected int _readBlockSize = 102400;

        protected int _readOffset;
        protected int _dataEnd;
        protected int _availableLength;

        /// <summary>Where the search for the last pattern goes on (the bytes before it are searched already).</summary>
        protected int _searchStartOffset;

        protected byte[] _firstPattern = new byte[0];
        protected byte[] _lastPattern = new byte[0];
        protected int _maxPatternLength;

        /// <summary>Search for the first pattern before the chunk; otherwise the chunk starts at the read offset.</summary>
        protected bool _needFindFirst;

        /// <summary>The chunk must end at the last pattern; otherwise the end of the stream also ends the last chunk.</summary>
        protected bool _needFindLast;

        /// <summary>Which of the two patterns the chunk takes in.</summary>
        protected IncomingBorder _incomingBorder;

        /// <summary>The stream has ended and its last chunk is given.</summary>
        protected bool _isFinished;

        protected readonly ByteDataChunk _resultChunk;

        protected TransportParserBase()
        {
            _buffer = new byte[_bufferSize];
            _resultChunk = new ByteDataChunk(_buffer, 0, 0);
        }

        public abstract ParserType ParserKind { get; }

        public ParserType ParserType => ParserKind;

        public virtual void InitializeParameters(ParserParameters parameters)
        {
            _inputStream = parameters.InputStream;
            _readOffset = 0;
            _dataEnd = 0;
            _availableLength = 0;
            _searchStartOffset = 0;
        }

        /// <summary>
        /// Reads up to count bytes from the stream after _dataEnd.
        /// </summary>
        protected void ReadMoreData(int count)
        {
            count = Math.Min(count, _bufferSize - _dataEnd);
            if (count <= 0)
            {
                throw new ParsingException("The parser's buffer is full");
            }
            int read = _inputStream.Read(_buffer, _dataEnd, count);
            if (read == 0)
            {
                throw new EndOfStreamException("Достигнут конец потока");
            }
            _dataEnd += read;
            _availableLength = _dataEnd - _readOffset;
        }

        /// <summary>
        /// Gives the next chunk between the first and the last pattern.
        /// </summary>
        public virtual ByteDataChunk ReadChunk(CancellationToken cancellationToken)
        {
            if (_isFinished)
            {
                throw new EndOfStreamException("Достигнут конец потока");
            }

            int firstIndex = _readOffset;
            int chunkStart = _readOffset;
            if (_needFindFirst && _firstPattern.Length > 0)
            {
                int from = _readOffset;
                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    int index = ByteSearch.IndexOf(_buffer, _firstPattern, from, _dataEnd - from);
                    if (index >= 0)
                    {
                        firstIndex = index;
                        chunkStart = index + _firstPattern.Length;
                        break;
                    }
                    // The bytes before the pattern are dropped; a pattern split between reads is kept.
                    from = Math.Max(from, _dataEnd - _maxPatternLength + 1);
                    _readOffset = from;
                    MakeRoom(from);
                    from = _readOffset;
                    ReadMoreData(_readBlockSize);
                }
                _searchStartOffset = chunkStart;
            }
            else if (_searchStartOffset < _readOffset || _searchStartOffset > _dataEnd)
            {
                _searchStartOffset = _readOffset;
            }

            int lastIndex;
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                int from = Math.Max(_searchStartOffset, chunkStart);
                lastIndex = _lastPattern.Length == 0 ? -1 : ByteSearch.IndexOf(_buffer, _lastPattern, from, _dataEnd - from);
                if (lastIndex >= 0)
                {
                    break;
                }
                _searchStartOffset = Math.Max(from, _dataEnd - _maxPatternLength + 1);
                int shift = MakeRoom(firstIndex);
                firstIndex -= shift;
                chunkStart -= shift;
                try
                {
                    ReadMoreData(_readBlockSize);
                }
                catch (EndOfStreamException)
                {
                    if (_needFindLast || _dataEnd == chunkStart)
                    {
                        throw;
                    }
                    _isFinished = true;
                    SetResult(firstIndex, chunkStart, _dataEnd, 0);
                    _readOffset = _dataEnd;
                    _availableLength = 0;
                    return _resultChunk;
                }
            }

            SetResult(firstIndex, chunkStart, lastIndex, _lastPattern.Length);
            _readOffset = lastIndex;
            _availableLength = _dataEnd - _readOffset;
            _searchStartOffset = _readOffset;
            return _resultChunk;
        }

        private void SetResult(int firstIndex, int chunkStart, int end, int lastLength)
        {
            bool withFirst = _incomingBorder == IncomingBorder.First || _incomingBorder == IncomingBorder.Both;
            bool withLast = _incomingBorder == IncomingBorder.Last || _incomingBorder == IncomingBorder.Both;
            int begin = withFirst ? firstIndex : chunkStart;
            _resultChunk.Buffer = _buffer;
            _resultChunk.BeginOffset = begin;
            _resultChunk.Length = (withLast ? end + lastLength : end) - begin;
        }

        /// <summary>
        /// When less than a read block is free at the end, moves the data from keepFrom on to the start of the
        /// buffer. Returns how far it moved.
        /// </summary>
        private int MakeRoom(int keepFrom)
        {
            if (_bufferSize - _dataEnd >= _readBlockSize || keepFrom == 0)
            {
                return 0;
            }
            int length = _dataEnd - keepFrom;
            Array.Copy(_buffer, keepFrom, _buffer, 0, length);
            _dataEnd = length;
            _readOffset = Math.Max(0, _readOffset - keepFrom);
            _searchStartOffset = Math.Max(0, _searchStartOffset - keepFrom);
            _availableLength = _dataEnd - _readOffset;
            return keepFrom;
        }
    }
}
