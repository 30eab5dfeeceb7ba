/*
 * Splits a byte stream into chunks that lie between a start pattern and an end pattern, and
 * reports each chunk as an offset and length into Buffer. InitializeParameters must run first: it
 * takes both patterns and the border mode from a PatternParser3 parameter object and resets the
 * search state. ReadChunk then loops, first searching for the start pattern and then for the end
 * pattern. When too few unsearched bytes remain, it compacts the buffer and reads more from the
 * stream. The _first/_part flags and the indices persist between calls, so a search that was
 * interrupted by cancellation resumes where it stopped.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Data;



public class PatternParser2 : FrameParserBase
{
    /// <summary>
    /// True while the start pattern is being sought; _part is true once it has been found and the
    /// end pattern is being sought, and only one of the two is set at a time.
    /// </summary>
    protected bool _first;
    protected bool _part;
    /// <summary>
    /// Position of the found start pattern in Buffer, or -1 when none is held; compaction uses it
    /// to keep the pattern and everything after it.
    /// </summary>
    protected int _firstindex;
    protected int _lastindex;
    protected byte[] _startBorder;
    protected byte[] _finishBorder;
    /// <summary>
    /// Chooses which of the two patterns are included in the reported chunk.
    /// </summary>
    protected IncomingBorder _border;

    public PatternParser2()
    {
    }

    public override void InitializeParameters(ParserParameters parameters)
    {
        base.InitializeParameters(parameters);
        _AddParserTickToPacket = true;

        // Reset so the next ReadChunk begins by looking for a start pattern.
        _first = true;
        _part = false;
        _firstindex = -1;
        _lastindex = -1;
        if (parameters is PatternParser3 ppp)
        {
            _startBorder = ppp.FirstPattern;
            _finishBorder = ppp.LastPattern;

            if (_startBorder == null)

                throw new NoNullAllowedException("Начальная граница шаблона поиска в парсере не задана {0EC5F030-6F92-47A6-A98F-102C4AD6FAD8}");
            if (_finishBorder == null)
                throw new NoNullAllowedException("Конечная граница шаблона поиска в парсере не задана {8ED35B4C-B01E-4C66-A48B-2274432825C5}");

            _border = ppp.Border;
            // ReadChunk searches only when more than this many unsearched bytes are present; for
            // example, a 2-byte start and a 4-byte end pattern give 4.
            RequiredLength = Math.Max(_startBorder.Length, _finishBorder.Length);
        }
    }

    public override ParserType ParserType => ParserType.PatternParser;
    
    /// <summary>
    /// Returns DataChunk once a full start-to-end pair has been found; if the token is cancelled
    /// first, DataChunk keeps the values from the previous pair.
    /// </summary>
    public virtual ByteDataChunk ReadChunk(CancellationToken token)
    {
        // Set when the end pattern was not found, so that compaction resumes the search at the
        // tail where a partial end pattern may sit, not right after the start pattern.
        bool alternative = false;
        while (!token.IsCancellationRequested)
        {
            if (dataRecievedCount > RequiredLength)
            {
                if (_first)
                {
                    _firstindex = ByteSearch.IndexOf(Buffer, _startBorder, StartOffset, dataRecievedCount);
                    if (_firstindex == -1)
                    {
                        // No start pattern found: only the last pattern-length bytes are kept as
                        // unsearched, so a pattern split across two reads is still found. For
                        // example, DataEnd 100 with a 3-byte pattern gives StartOffset 97 and a
                        // count of 3, which forces another read.
                        StartOffset = DataEnd - _startBorder.Length;
                        dataRecievedCount = DataEnd - StartOffset;
                    }
                    else
                    {
                        // A start pattern that ends exactly at DataEnd is moved to index 0, so the
                        // rest of the chunk can be read into the space after it.
                        if (_firstindex + _startBorder.Length == DataEnd)
                        {
                            System.Buffer.BlockCopy(Buffer, _firstindex, Buffer, 0, _startBorder.Length);
                            _firstindex = 0;
                            DataEnd = _startBorder.Length;
                        }
                        StartOffset = _firstindex + _startBorder.Length;
                        dataRecievedCount = DataEnd - StartOffset;
                        _first = false;
                        _part = true;
                        // Re-enters the loop so the end search runs at once if enough bytes follow
                        // the start pattern.
                        continue;
                    }
                }

                if (_part)
                {
                    _lastindex = ByteSearch.IndexOf(Buffer, _finishBorder, StartOffset, dataRecievedCount);
                    if (_lastindex == -1)
                    {
                        // Like the start case, the tail is kept so an end pattern split across
                        // reads is found; _firstindex is kept, so the start pattern stays in
                        // place.
                        StartOffset = DataEnd - _finishBorder.Length;
                        dataRecievedCount = DataEnd - StartOffset;
                        alternative = true;
                    }
                    else
                    {
                        // The next start search begins at the end pattern itself, not after it, so
                        // the same bytes can also match as the next start pattern.
                        StartOffset = _lastindex;
                        dataRecievedCount = DataEnd - StartOffset;
                        _first = true;
                        _part = false;
                        int size;

                        IncomingBorder b = _border;

                        // Example: a 2-byte start pattern at 10 and a 3-byte end pattern at 20
                        // give NoBorders 12/8, First 10/10, Last 12/11 and Both 10/13 as
                        // begin/length; any other value leaves DataChunk unchanged.
                        switch (b)
                        {
                            case IncomingBorder.NoBorders:
                                size = _lastindex - (_firstindex + _startBorder.Length);
                                DataChunk.BeginOffset = _firstindex + _startBorder.Length;
                                DataChunk.Length = size;
                                break;
                            case IncomingBorder.First:
                                size = _lastindex - _firstindex;
                                DataChunk.BeginOffset = _firstindex;
                                DataChunk.Length = size;
                                break;
                            case IncomingBorder.Last:
                                size = _lastindex + _finishBorder.Length - (_firstindex + _startBorder.Length);
                                DataChunk.BeginOffset = _firstindex + _startBorder.Length;
                                DataChunk.Length = size;
                                break;
                            case IncomingBorder.Both:
                                size = _lastindex + _finishBorder.Length - _firstindex;
                                DataChunk.BeginOffset = _firstindex;
                                DataChunk.Length = size;
                                break;
                        }
                        _firstindex = _lastindex = -1;
                        break;
                    }
                }
            }
            if (dataRecievedCount <= RequiredLength)
            {
                // When a start pattern is held and fewer than ChunkSize bytes are free, the data
                // from the start pattern onward is shifted to index 0, so the chunk offsets stay
                // consistent.
                if (_firstindex > 0 && BufferCapacity - DataEnd < ChunkSize)
                {
                    System.Buffer.BlockCopy(Buffer, _firstindex, Buffer, 0, DataEnd - _firstindex);
                    DataEnd -= _firstindex;
                    _firstindex = 0;
                    if (alternative)
                    {
                        StartOffset = DataEnd - _finishBorder.Length;
                    }
                    else
                    {
                        // The end search had not run yet, so it restarts right after the moved
                        // start pattern.
                        StartOffset = _startBorder.Length;
                    }
                    dataRecievedCount = DataEnd - StartOffset;
                    alternative = false;
                }
                // With no start pattern held, everything before StartOffset is discarded.
                if (_firstindex == -1 && BufferCapacity - DataEnd < ChunkSize)
                {
                    System.Buffer.BlockCopy(Buffer, StartOffset, Buffer, 0, DataEnd - StartOffset);
                    DataEnd -= StartOffset;
                    StartOffset = 0;
                    dataRecievedCount = DataEnd - StartOffset;
                }
                // Reads up to ChunkSize more bytes, after which the loop checks the counts again.
                ReadFromStream(ChunkSize);
            }
        }
        return DataChunk;
    }
}
