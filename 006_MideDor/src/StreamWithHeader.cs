/// <summary>
/// Holds the stream, chunk marker and chunk length that ByteChunkReader2 reads in ApplyParameters.
/// HeaderLength is the whole chunk length, not the marker length.
/// </summary>
internal class StreamWithHeader : TransportPattern {
    private readonly byte[] headerBytes;
    private readonly int headerLength;
    public StreamWithHeader(System.IO.Stream stream, byte[] headerBytes, int headerLength) : base(stream) {
        this.headerBytes = headerBytes;
        this.headerLength = headerLength;
    }
    public byte[] HeaderBytes {
        get {
            return headerBytes;
        }
    }
    public int HeaderLength {
        get {
            return headerLength;
        }
    }
}
