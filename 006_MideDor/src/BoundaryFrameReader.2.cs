/*
 * Cuts frames out of a byte stream by finding a start token and then an end token in the growable
 * buffer inherited from FrameStreamReader. ReadBuffer alternates between two phases, tracked by
 * searchingStart and _searchBeginning. It pulls more data through ReadChunk whenever too few
 * unscanned bytes remain. The border setting decides whether the tokens themselves are copied into
 * the returned frame. Between calls, buffer, readPosition and pendingBytes keep the bytes after
 * the last end token, so the next call resumes from there.
 */
using System.IO;

/// <summary> Класс парсит входной MJPEG-поток вернувшийся по getimage запросу на являющихся кадрами </summary>
public class BoundaryFrameReader : FrameStreamReader
{
    #region Constructors (1)

    /// <summary> Конструктор класса BoundaryFrameReader </summary>
    public BoundaryFrameReader(Stream inputStream, byte[] beginningToken, byte[] endingToken, MideDor.DevCon.Novus.Basic.Parser.IncomingBorder borderType)
        : base(inputStream)
    {
        // Scanning happens only while more than this many bytes are pending, so that either token
        // can fit in the unscanned region.
        minimumScanLength = System.Math.Max(beginningToken.Length, endingToken.Length);
        startBoundary = beginningToken;
        endBoundary = endingToken;
        border = borderType;
        // The reader starts in the start-token phase, and _searchBeginning marks the end-token
        // phase. Indices of -1 mean no frame is in progress.
        searchingStart = true;
        _searchBeginning = false;
        startIndex = -1;
        endIndex = -1;
    }

    #endregion Constructors

    #region Properties (1)

    #endregion Properties

    #region Methods (3)

    // Public Methods (1)

    /// <summary> Возвращает следующий кадр извлечённый из входного потока </summary>
    public override byte[] ReadBuffer()
    {
        byte[] frame = null;
        bool cutEnd = false;

        while (frame == null)
        {
            // With too few pending bytes the search is skipped, and the block below reads more
            // data.
            if (pendingBytes > minimumScanLength)
            {
                if (searchingStart)
                {
                    startIndex = ByteSearch.IndexOf2(buffer, startBoundary, readPosition, pendingBytes);
                    if (startIndex == -1)
                    {
                        // With no start token found, only the last token-length bytes are kept as
                        // pending, so a token split across two reads is still found next time.
                        readPosition = bufferEnd - startBoundary.Length;
                        pendingBytes = bufferEnd - readPosition;
                    }
                    else
                    {
                        // A token that ends exactly at bufferEnd has nothing after it, so it is
                        // moved to offset 0, which frees the rest of the buffer for the frame
                        // body.
                        if (startIndex + startBoundary.Length == bufferEnd)
                        {
                            System.Buffer.BlockCopy(buffer, startIndex, buffer, 0, startBoundary.Length);
                            startIndex = 0;
                            bufferEnd = startBoundary.Length;
                        }

                        readPosition = startIndex + startBoundary.Length;
                        pendingBytes = bufferEnd - readPosition;

                        searchingStart = false;
                        _searchBeginning = true;
                        continue;
                    }
                }

                if (_searchBeginning)
                {
                    endIndex = ByteSearch.IndexOf2(buffer, endBoundary, readPosition, pendingBytes);
                    if (endIndex == -1)
                    {
                        // This follows the same overlap rule as the start token. cutEnd records it
                        // so the compaction below resumes the end search at the tail rather than
                        // right after the start token.
                        readPosition = bufferEnd - endBoundary.Length;
                        pendingBytes = bufferEnd - readPosition;
                        cutEnd = true;
                    }
                    else
                    {
                        // The next start search begins at the end token's position, not after it,
                        // so the end token's bytes are scanned again.
                        readPosition = endIndex;
                        pendingBytes = bufferEnd - readPosition;
                        searchingStart = true;
                        _searchBeginning = false;

                        // For example, with startIndex 10, both token lengths 2 and endIndex 50:
                        // NoBorders copies 38 bytes from 12, First copies 40 from 10, Last copies
                        // 40 from 12, and Both copies 42 from 10.
                        switch (border)
                        {
                            case MideDor.DevCon.Novus.Basic.Parser.IncomingBorder.NoBorders:
                                int rSize = endIndex - (startIndex + startBoundary.Length);
                                frame = new byte[rSize];
                                System.Buffer.BlockCopy(buffer, startIndex + startBoundary.Length, frame, 0, rSize);
                                break;
                            case MideDor.DevCon.Novus.Basic.Parser.IncomingBorder.First:
                                int fSize = endIndex - startIndex;
                                frame = new byte[fSize];
                                System.Buffer.BlockCopy(buffer, startIndex, frame, 0, fSize);
                                break;
                            case MideDor.DevCon.Novus.Basic.Parser.IncomingBorder.Last:
                                int lSize = endIndex + endBoundary.Length - (startIndex + startBoundary.Length);
                                frame = new byte[lSize];
                                System.Buffer.BlockCopy(buffer, startIndex + startBoundary.Length, frame, 0, lSize);
                                break;
                            case MideDor.DevCon.Novus.Basic.Parser.IncomingBorder.Both:
                                int bSize = endIndex + endBoundary.Length - startIndex;
                                frame = new byte[bSize];
                                System.Buffer.BlockCopy(buffer, startIndex, frame, 0, bSize);
                                break;
                        }

                        // Clearing the indices tells the compaction logic in later calls that no
                        // frame is in progress.
                        startIndex = endIndex = -1;
                        break;
                    }
                }
            }

            if (pendingBytes <= minimumScanLength)
            {
                // When a frame is in progress and free space is below one chunk, the frame is
                // shifted from startIndex to offset 0 instead of letting ReadChunk grow the
                // buffer.
                if (startIndex > 0 && bufferCapacity - bufferEnd < ReadChunkSize)
                {
                    System.Buffer.BlockCopy(buffer, startIndex, buffer, 0, bufferEnd - startIndex);
                    bufferEnd -= startIndex;
                    startIndex = 0;
                    if (cutEnd)
                        readPosition = bufferEnd - endBoundary.Length;
                    else
                        readPosition = startBoundary.Length;
                    pendingBytes = bufferEnd - readPosition;
                    cutEnd = false;
                }

                // When no frame is in progress and space runs short, everything before
                // readPosition is discarded.
                if (startIndex == -1 && bufferCapacity - bufferEnd < ReadChunkSize)
                {
                    System.Buffer.BlockCopy(buffer, readPosition, buffer, 0, bufferEnd - readPosition);
                    bufferEnd -= readPosition;
                    readPosition = 0;
                    pendingBytes = bufferEnd - readPosition;
                }

                // A result of zero or less means the stream ended, so the loop exits and null is
                // returned. ReadChunk may also grow the buffer and throw IOException once it
                // passes MaxFrameSize.
                if (ReadChunk(ReadChunkSize) <= 0)
                    break;
            }
        }
        return frame;
    }

    #endregion Methods

    protected byte[] startBoundary;
    protected byte[] endBoundary;
    protected MideDor.DevCon.Novus.Basic.Parser.IncomingBorder border;
    protected bool searchingStart;
    protected bool _searchBeginning;
    protected int startIndex;
    protected int endIndex;
}
