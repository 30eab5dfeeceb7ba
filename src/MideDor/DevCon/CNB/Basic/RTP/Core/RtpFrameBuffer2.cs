using System;
using System.IO;

namespace MideDor.DevCon.CNB.Basic.RTP.Core
{
    /// <summary>
    /// Класс описывающий поток данных
    /// </summary>
    public class RtpFrameBuffer2
    {
        /// <summary>
        /// Read into one growing buffer; data from WritePosition on is free space.
        /// </summary>
        protected System.IO.Stream BaseStream = null;   //поток данных из которого идёт перекачка
        protected byte[] buffer;
        /// <summary>
        /// Growth stops with an exception once the size passes 20 MiB.
        /// </summary>
        protected const int MaxBufferSize = 20 * 1024 * 1024;
        protected int PendingLength = 0;
        protected const int ReadChunkSize = 100 * 1024;
        protected int WritePosition = 0;   //Количество байт в буфере, т.е. та позиция на которую считано из потока
        protected int BytesAvailable = 0;   //Количество непрочитанных байт в буфере
        protected int ReadPosition = 0;
        protected int BufferSize = 1024 * 256; //текущий размер буфера в байтах (буфер кадров)
        
        public RtpFrameBuffer2(System.IO.Stream source)
        {
            BaseStream = source;
            buffer = new byte[BufferSize]; //Что-бы захватил весь несколько кадровый
            
            ReadPosition = 0;
            WritePosition = 0;
            BytesAvailable = 0;
        }

        public int ReadChunk(int length)
        {
            EnsureCapacity(length);

            // May return fewer bytes than asked; only bytes actually read move WritePosition.
            int bytesRead = BaseStream.Read(buffer, WritePosition, length);

            WritePosition += bytesRead;
            BytesAvailable = WritePosition - ReadPosition;
            return bytesRead;
        }

        public void EnsureCapacity(int length)
        {
            while (BufferSize - WritePosition < length)
            {
                if (BufferSize > MaxBufferSize)
                { throw new System.IO.IOException("Буффер кадров достиг " + BufferSize.ToString() + " б (камера шлёт неверные данные)"); }
                // Grows by exactly the requested length each pass, so one large request takes a
                // single step.
                Array.Resize(ref buffer, BufferSize + length);
                BufferSize += length;
            }
        }

        /// <summary>
        /// The resized array and its new size are handed back to the caller; the field buffer is
        /// not changed.
        /// </summary>
        public void EnsureCapacity(ref byte[] buffer, ref int indexEnd, int startIndex, int length)
        {
            while (indexEnd - startIndex < length)
            {
                if (indexEnd > MaxBufferSize)
                { throw new System.IO.IOException("Буффер кадров достиг " + indexEnd.ToString() + " б (камера шлёт неверные данные)"); }
                Array.Resize(ref buffer, indexEnd + length);
                indexEnd += length;
            }
        }

        public virtual byte[] GetFrameBytes()
        {
            return null;
        }
    }
}
