/*
 * Collects bytes from a stream into one byte array that grows on demand, so callers can gather
 * data before parsing it. FillBuffer first calls EnsureCapacity, then reads in at WritePosition
 * and recomputes AvailableBytes from the write and read positions. ReadFrame is a virtual hook and
 * returns null in this base class.
 */
namespace CameraStreaming
{
    using System;
    using System.IO;

    public class BufferedStreamReader
    {
        protected Stream BaseStream;
        protected byte[] Buffer;
        protected int PendingCount;
        protected int WritePosition;
        protected int AvailableBytes;
        protected int ReadPosition;
        /// <summary>
        /// The initial size 0x40000 is 262144 bytes. EnsureCapacity raises it.
        /// </summary>
        protected int BufferSize = 0x40000;
        public BufferedStreamReader(Stream stream)
        {
            this.BaseStream = stream;
            this.Buffer = new byte[this.BufferSize];
            this.ReadPosition = 0;
            this.WritePosition = 0;
            this.AvailableBytes = 0;
        }

        public int FillBuffer(int length)
        {
            this.EnsureCapacity(length);
            // Stream.Read may return fewer bytes than requested, and 0 at end of stream, so only
            // readLen advances WritePosition.
            int readLen = BaseStream.Read(this.Buffer, this.WritePosition, length);
            this.WritePosition += readLen;
            this.AvailableBytes = this.WritePosition - this.ReadPosition;
            return readLen;
        }

        public void EnsureCapacity(int length)
        {
            //计算空间是否够大
            while (this.BufferSize - this.WritePosition < length)
            {
                // Once the size is above 0x1400000 bytes (20971520), it throws instead of growing.
                // Example: with size 262144, write position 262000 and length 500, only 144 bytes
                // are free, so the buffer grows to 262644 and the loop ends.
                if (this.BufferSize > 0x1400000)
                {
                    throw new IOException("Buffer frames reached " + this.BufferSize.ToString() + " B (camera shut incorrect data)");
                }
                Array.Resize<byte>(ref this.Buffer, this.BufferSize + length);
                this.BufferSize += length;
            }
        }

        public void ResizeBuffer(byte[] sourceBuf, int totalCopyLength, int receiveCnt, int bufferSize)
        {
            while (totalCopyLength - receiveCnt < bufferSize)
            {
                if (totalCopyLength > 0x1400000)
                {
                    throw new IOException("Buffer frames reached " + totalCopyLength.ToString() + " B (camera shut incorrect data)");
                }
                Array.Resize<byte>(ref sourceBuf, totalCopyLength + bufferSize);
                totalCopyLength += bufferSize;
            }
        }

        public virtual byte[] ReadFrame()
        {
            return null;
        }
    }

}
