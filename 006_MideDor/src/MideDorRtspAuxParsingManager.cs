/*
 * Splits a byte stream of interleaved packets, each a fixed-size header followed by BlockOffset
 * bytes, and hands copies of matching packets to subscribers. ReadFrames fills the inherited
 * buffer in ReadChunkSize pieces and parses every complete packet it holds. When a packet is cut
 * off, it reads more data until the packet is whole. Each packet's PayloadType is matched against
 * every subscription's Channel. Leftover partial data is moved to the buffer start after each
 * pass, so ReadOffset and WriteOffset always frame the unread bytes.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

public class MideDorRtspAuxParsingManager : FrameBuffer2
{
   /// <summary>
   /// The list is kept by reference, so subscriptions the caller adds or removes change later
   /// dispatch.
   /// </summary>
   private List<StreamSubscription> _streams;

   public MideDorRtspAuxParsingManager(Stream stream, List<StreamSubscription> streams)
      : base(stream)
   {
      _streams = streams;
      // Parsing starts only once a full header is buffered, because the header gives the packet
      // length.
      MinHeaderBytes = PacketHeader2.HeaderSize;
   }
   /// <summary>
   /// Выполнить метод фоновых вычислений
   /// </summary>
   public void ReadFrames(CancellationToken cancellationToken)
   {
      int readedBytesCount = 0;
      // Cancellation is checked only after a Read returns, so a blocking Read is not interrupted;
      // a zero-byte read ends the loop quietly.
      while ((readedBytesCount = BaseStream.Read(Buffer, WriteOffset, ReadChunkSize)) > 0 && !cancellationToken.IsCancellationRequested)
      {
         WriteOffset += readedBytesCount;
         AvailableBytes = (WriteOffset - ReadOffset);

         if (readedBytesCount <= 0)
         {
            throw new Exception("Ошибка чтения из сокета 1");
         }

         //до тех пор, пока есть данные резерва и их достаточно
         while (AvailableBytes >= MinHeaderBytes)
         {
            //defining an RTP packet
            PacketHeader2 rtpHeader = new PacketHeader2(Buffer, ReadOffset, PacketHeader2.HeaderSize);
            // BlockOffset is the length of the packet body that follows the header.
            if (rtpHeader.BlockOffset < 0)
            {
               throw new Exception("Некорректная длина RTP пакета");
            }

            //если текущие данные не содержат полный пакет, сделать их полными, путем дочитывания недостающих данных из потока
            while (AvailableBytes < PacketHeader2.HeaderSize + rtpHeader.BlockOffset)
            {
               //надо ли смещать (refresh) вектор данных?
               if (BufferCapacity - WriteOffset < ReadChunkSize)
               {
                  System.Buffer.BlockCopy(Buffer, ReadOffset, Buffer, 0, AvailableBytes);
                  ReadOffset = 0;
                  WriteOffset = AvailableBytes;
               }


               EnsureCapacity(ReadChunkSize);
               readedBytesCount = BaseStream.Read(Buffer, WriteOffset, ReadChunkSize);
               WriteOffset += readedBytesCount;
               AvailableBytes = WriteOffset - ReadOffset;
               // A closed stream in the middle of a packet throws, unlike the quiet exit of the
               // outer loop.
               if (readedBytesCount <= 0)
               {
                  throw new Exception("Ошибка чтения из сокета 2");
               }
            }

            // After this, ReadOffset points just past the packet, so the body begins BlockOffset
            // bytes before it.
            ReadOffset += PacketHeader2.HeaderSize + rtpHeader.BlockOffset;
            AvailableBytes = (WriteOffset - ReadOffset);



            foreach (StreamSubscription subscription in _streams)
            {
               //Проверка того, что в потоке содержится идентификатор требуемого потока
               if (subscription.Channel.Contains(rtpHeader.PayloadType.ToString()))
               {
                  // Body start plus the subscription's Slot, e.g. ReadOffset 100, BlockOffset 40,
                  // Slot 4 copies from 64; out-of-range offsets skip that subscriber.
                  int copyOffset = ReadOffset - rtpHeader.BlockOffset + subscription.Slot;
                  if (copyOffset < 0 || copyOffset > WriteOffset - rtpHeader.BlockOffset)
                  {
                     continue;
                  }
                  // Each subscriber gets its own new array, so a callback can keep it after the
                  // buffer is reused.
                  byte[] rtpPacket = new byte[rtpHeader.BlockOffset];
                  System.Buffer.BlockCopy(Buffer, copyOffset, rtpPacket, 0, rtpHeader.BlockOffset);
                  
                  subscription.Callback.Invoke(rtpPacket);
               }
            }
         }


         //перед чтением данных из буфера его нужно смещать (refresh)
         if (AvailableBytes != 0)
         {
            // Moves the incomplete packet tail to the front, so the next Read appends right after
            // it.
            System.Buffer.BlockCopy(Buffer, ReadOffset, Buffer, 0, AvailableBytes);
         }

         ReadOffset = 0;
         WriteOffset = AvailableBytes;

         EnsureCapacity(ReadChunkSize);
      }
   }
}
