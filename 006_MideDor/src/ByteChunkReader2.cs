/// <summary>
/// Cuts a byte stream into fixed-length chunks that each begin with a known marker. ApplyParameters
/// takes the marker and the chunk length from a StreamWithHeader. ReadChunk then repeats two steps:
/// TryFindHeader searches the buffered bytes and, on a hit, sets currentChunk through ExtractChunk;
/// FillBuffer compacts the unread tail and reads up to 102400 more bytes. readPosition,
/// availableBytes and headerIndex hold the scan position between calls.
/// </summary>
internal class ByteChunkReader2 : IChunkReaderInit {
    private byte[] headerBytes;
    private int headerLength;
    private int headerIndex;
    public override Basic.Parsing.TransportLevel.ParserType GetParserType() {
        return (Basic.Parsing.TransportLevel.ParserType)8;
    }
    public override void ApplyParameters(TransportPattern pattern) {
        base.InitializeParameters(pattern);
        headerIndex = -1;
        StreamWithHeader headerPattern = (object)pattern as StreamWithHeader;
        if ((object)headerPattern == null) {
            return;
        }
        headerBytes = headerPattern.HeaderBytes;
        headerLength = headerPattern.HeaderLength;
        // A search starts only once more than one whole chunk length of bytes is available.
        remainingThreshold = headerLength;
    }
    public Basic.Data.ByteDataChunk ReadChunk(System.Threading.CancellationToken cancellationToken) {
        while (!cancellationToken.IsCancellationRequested) {
            bool found = TryFindHeader();
            if (found) {
                break;
            }
            // Refill only when too few bytes remain for a whole chunk.
            if (availableBytes <= remainingThreshold) {
                FillBuffer();
            }
        }
        return currentChunk;
    }
    private bool TryFindHeader() {
        if (availableBytes <= remainingThreshold) {
            return false;
        }
        headerIndex = ByteSearch.IndexOf2(buffer, headerBytes, readPosition, availableBytes);
        if (headerIndex != -1 && headerIndex + headerLength > bufferLength) {
            // The chunk is not fully buffered yet; keep it from its header and read more.
            readPosition = headerIndex;
            availableBytes = bufferLength - readPosition;
            headerIndex = -1;
            return false;
        }
        if (headerIndex != -1) {
            ExtractChunk();
            return true;
        }
        // With no marker found, only the last marker-length bytes are kept, so a marker split
        // across two reads can still match. For example, bufferLength 1000 and an 8-byte marker
        // leave readPosition 992 and availableBytes 8.
        readPosition = bufferLength - headerBytes.Length;
        availableBytes = bufferLength - readPosition;
        return false;
    }
    private void ExtractChunk() {
        // This is reachable only when the chunk length is no larger than the marker; the marker
        // then moves to the buffer start.
        if (headerIndex + headerBytes.Length == bufferLength) {
            System.Buffer.BlockCopy((System.Array)buffer, headerIndex, (System.Array)buffer, 0, headerBytes.Length);
            headerIndex = 0;
            bufferLength = headerBytes.Length;
        }
        // Skip past the chunk. A marker at 200 with chunk length 154 and bufferLength 1000 gives
        // readPosition 354 and availableBytes 646.
        readPosition = headerIndex + headerLength;
        availableBytes = bufferLength - readPosition;
        ((Basic.Data.DataChunk<byte>)currentChunk).BeginOffset = headerIndex;
        ((Basic.Data.DataChunk<byte>)currentChunk).Length = headerLength;
    }
    private void FillBuffer() {
        // Compaction happens only when no marker is pending and streamOffset - bufferLength is
        // under 102400. After an extraction, headerIndex stays set until the next search, so a
        // refill before that search does not move any bytes.
        if (headerIndex == -1 && streamOffset - bufferLength < 102400) {
            System.Buffer.BlockCopy((System.Array)buffer, readPosition, (System.Array)buffer, 0, bufferLength - readPosition);
            bufferLength -= readPosition;
            readPosition = 0;
            availableBytes = bufferLength - readPosition;
        }
        base.FillBuffer(102400);
    }
}
