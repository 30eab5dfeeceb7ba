using System;
using System.IO;

namespace CameraStreaming
{
    /// <summary>
    /// Base of the readers that take header-framed messages (HTTP multipart parts and the like) off a device
    /// stream: holds the receive buffer, its filled length and the unread bytes from readOffset on.
    /// </summary>
    public abstract class StreamMessageReader
    {
        protected readonly Stream stream;

        /// <summary>Size of the receive buffer; readers compact it when less than 100 KiB stays free.</summary>
        protected int bufferSize = 2 * 1024 * 1024;

        protected byte[] buffer;

        /// <summary>Number of bytes received into buffer.</summary>
        protected int dataLength;

        /// <summary>First byte not yet consumed.</summary>
        protected int readOffset;

        /// <summary>Received bytes not yet consumed (dataLength - readOffset).</summary>
        protected int pendingBytes;

        /// <summary>Fewer pending bytes than this cannot hold the header line looked for.</summary>
        protected int minimumHeaderLength;

        protected StreamMessageReader(Stream stream)
        {
            this.stream = stream;
            this.buffer = new byte[this.bufferSize];
        }

        /// <summary>Body of the next message, or null when the stream has ended.</summary>
        public abstract byte[] ReadMessageBody();

        /// <summary>
        /// Appends up to maxCount bytes (no more than the buffer has room for) to the received data and returns how
        /// many came; 0 at the end of the stream, after a failed read or with a full buffer.
        /// </summary>
        protected int ReadFromStream(int maxCount)
        {
            int count = Math.Min(maxCount, this.bufferSize - this.dataLength);
            if (count <= 0)
                return 0;
            int read;
            try
            {
                read = this.stream.Read(this.buffer, this.dataLength, count);
            }
            catch (IOException)
            {
                return 0;
            }
            catch (ObjectDisposedException)
            {
                return 0;
            }
            if (read > 0)
            {
                this.dataLength += read;
                this.pendingBytes = this.dataLength - this.readOffset;
            }
            return read;
        }
    }
}
