using System;
using System.IO;

namespace CameraStreaming
{
    /// <summary>
    /// Base of the readers that scan a device stream for blocks: holds the receive buffer, how much of it is
    /// filled (DataLength) and the part not yet scanned (ScanOffset, BytesToScan).
    /// </summary>
    public abstract class StreamReaderBase
    {
        protected readonly Stream Stream;

        /// <summary>Size of the receive buffer; readers compact it when less than 100 KiB stays free.</summary>
        protected int BufferSize = 2 * 1024 * 1024;

        protected byte[] DataBuffer;

        /// <summary>Number of bytes received into DataBuffer.</summary>
        protected int DataLength;

        /// <summary>Where the next search starts.</summary>
        protected int ScanOffset;

        /// <summary>Received bytes from ScanOffset on.</summary>
        protected int BytesToScan;

        /// <summary>Fewer unscanned bytes than this cannot hold a marker, so more are read first.</summary>
        protected int MarkerLength;

        protected StreamReaderBase(Stream stream)
        {
            Stream = stream;
            DataBuffer = new byte[BufferSize];
        }

        /// <summary>Next block of the stream, or null when the stream has ended.</summary>
        public abstract byte[] ReadBetweenMarkers();

        /// <summary>
        /// Appends up to maxCount bytes (no more than the buffer has room for) to the received data. Returns how
        /// many came: 0 at the end of the stream or with a full buffer, -1 when the read failed.
        /// </summary>
        protected int ReadFromStream(int maxCount)
        {
            int count = Math.Min(maxCount, BufferSize - DataLength);
            if (count <= 0)
                return 0;
            int read;
            try
            {
                read = Stream.Read(DataBuffer, DataLength, count);
            }
            catch (IOException)
            {
                return -1;
            }
            catch (ObjectDisposedException)
            {
                return -1;
            }
            if (read > 0)
            {
                DataLength += read;
                BytesToScan = DataLength - ScanOffset;
            }
            return read;
        }
    }
}
