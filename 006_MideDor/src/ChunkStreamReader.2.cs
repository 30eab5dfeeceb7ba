/*
 * Splits a byte stream into framed chunks held in one buffer inherited from BaseFramedTransport.
 * ReadChunk reads the stream in 102400-byte blocks, has ParseHeader set the body length, and
 * returns the body without its first 8 bytes. Unread bytes are moved to the front of the buffer
 * whenever less than one block of free space is left at the end.
 */
using System;
using System.IO;
using Basic.Parsing.TransportLevel.Parser;
using Basic.Data;
using Basic.Interfaces.MediaParsing;

public class ChunkStreamReader : BaseFramedTransport
{
    private const int ReadBlockSize = 102400;

    public ChunkStreamReader(Stream readStream) :
        base(readStream)
    { }

    public ByteDataChunk ReadChunk()
    {
        // Resetting these fields clears the previous frame's values before the next header is
        // parsed.
        _bodyLength = -1;
        _contentType = string.Empty;
        while (true)
        {
            // _bodyLength counts the 8 leading bytes. For example, with _startIndex 0 and
            // _bodyLength 108, the chunk is offset 8 with length 100, and the next frame starts at
            // 108. The same _frameChunk object is updated and returned on every call.
            if (_dataLength >= _bodyLength && _headerParsed)
            {
                _frameChunk.BeginOffset = _startIndex + 8;
                _frameChunk.Length = _bodyLength - 8;
                _startIndex += _bodyLength;
                _dataLength = _endIndex - _startIndex;
                _headerParsed = false;
                return _frameChunk;
            }
            if (_dataLength > _headerLength && !_headerParsed)
            {
                _headerParsed = ParseHeader();
            }
            // Enough data is already buffered for the parsed frame, so the loop returns it without
            // reading more from the stream.
            if (_headerParsed && _dataLength >= _bodyLength)
            {
                continue;
            }
            // Compaction moves only the unread _dataLength bytes to index 0, which frees room for
            // the next ReadBlockSize read.
            if (_bufferSize - _endIndex < ReadBlockSize)
            {
                if (_dataLength != 0 && _startIndex != 0)
                {
                    if (_dataLength + _startIndex <= _buffer.Length)
                    {
                        Buffer.BlockCopy(_buffer, _startIndex, _buffer, 0, _dataLength);
                    }
                    else
                    {
                        throw new Exception("Ошибка: " + _dataLength + " + " + _startIndex + " > " + _buffer.Length);
                    }
                }
                _startIndex = 0;
                _endIndex = _dataLength;
            }
            ReadFromStream(ReadBlockSize);
        }
    }
}
