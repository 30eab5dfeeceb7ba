using System;
using System.IO;
using System.Threading;

using Basic.Data;
using Basic.Exceptions;

[System.Obsolete("Устарело от 20.01.2014")]
public partial class ChunkedStreamParser : StreamParserBase
{
    ///<summary>Конструктор для ручной инициализации класса.</summary>
    ///<param name="inStream">Поток, из которого производится чтение данных.</param>
    ///<param name="inPacketLoader">Функция, загружающая очередной пакет из потока.</param>
    ///<param name="inBufferInformationAppender">Функция, позволяющая добавлять в буфер данных дополнительную информацию о блоке, загруженном с помощью функции inPacketLoader.</param>
    ///<param name="aBufferChunkSize">Размер блока буфера данных.</param>
    ///<param name="aBufferSynchronizationBytes">Последовательность байт, обозначающая границу между пакетами в буфере данных.</param>
    ///<param name="aSynchronizationRoot">Объект синхронизации.</param>
    ///<param name="aAppendFirstSyncBytesRequired">Флаг, показывающий, требуется ли по окончании вставлять в буфер первые байты сигнатуру пакета или нет.</param>
    ///<remarks>Объект синхронизации необходим для синхронизации клиентов для конкретного потока. Указание объекта синхронизации обязательно.</remarks>
    public ChunkedStreamParser(Stream inStream, Func<ByteDataChunk, PacketInfo> inPacketLoader, Action<ByteDataChunk, byte> inBufferInformationAppender, int aBufferChunkSize, byte[] aBufferSynchronizationBytes, object aSynchronizationRoot, bool aAppendFirstSyncBytesRequired = false) : base(inStream, inPacketLoader, inBufferInformationAppender, aBufferChunkSize, aBufferSynchronizationBytes)
    {
        // The lock is shared by every client of one stream, and only reads from the stream run
        // under it.
        syncRoot = aSynchronizationRoot; // Устанавливаем объект синхронизации.

        includeHeader = aAppendFirstSyncBytesRequired;
    }

    // Загружаем очередной пакет.
    public override void Process()
    {
        PacketInfo packetInfo = null;
        while (true)
        {
            /* Если данных недостаточно для загрузки минимального пакета, то читаем данные из входного потока. */
            bool lockTaken = false; // Флаг захвата объекта синхронизации.
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken); // Захватываем объект синхронизации.
                LoadData(chunkSize); // Подгружаем данные, если необходимо.
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncRoot); // Освобождаем объект синхронизации.
                }
            }

            // Too little data for even the smallest packet, so read more before parsing.
            if (availableLength < minPacketLength)
            {
                continue;
            }

            /* Пакет может располагаться полностью в буфере. */
            while (availableLength >= minPacketLength) // Если в буфере есть данные для анализа...
            {
                // Настраиваем блок данных на непроанализированную часть буфера.
                dataChunk.BeginOffset = readOffset;
                dataChunk.Length = availableLength;
                packetInfo = packetLoader(dataChunk); // Загружаем информацию о пакете.
                // Parsing goes ahead only when the packet starts with the sync bytes; otherwise
                // the stream is searched for the next one.
                if (BufferSearcher.Matches(packetInfo.Signature, syncBytes)) // Если сигнатура данных соответствует требуемой...
                {
                    // Length is checked before waiting for the rest, so a packet larger than the
                    // buffer can never stall the loop.
                    if (packetInfo.TotalLength <= 0 || packetInfo.TotalLength > bufferCapacity) // Пакет должен помещаться в буфер.
                    {
                        throw new ParsingException("Недопустимый размер пакета.");
                    }
                    // Загружаем недостающие данные для анализа.
                    while (availableLength < packetInfo.TotalLength) // Если пакет находится в буфере не полностью...
                    {
                        // Проверяем, не будет ли размер остатка буфера маленьким.
                        if ((bufferCapacity - writeOffset) < chunkSize)
                        {
                            System.Buffer.BlockCopy(buffer, readOffset, buffer, 0, availableLength); // Переносим данные в начало буфера, чтобы высвободить место для нового блока.
                            readOffset = 0;
                            writeOffset = availableLength;
                        }

                        lockTaken = false; // Флаг захвата объекта синхронизации.
                        try
                        {
                            Monitor.Enter(syncRoot, ref lockTaken); // Захватываем объект синхронизации.
                            LoadData(chunkSize); // Подгружаем данные, если необходимо.
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                Monitor.Exit(syncRoot); // Освобождаем объект синхронизации.
                            }
                        }
                    }

                    // With the header included the payload begins at the packet start, otherwise
                    // it starts after the header.
                    int packetLength = readOffset + (includeHeader ? 0 : packetInfo.HeaderLength);
                    dataChunk.BeginOffset = packetLength;
                    dataChunk.Length = packetInfo.PayloadLength;
                    bufferInformationAppender(dataChunk, packetInfo.Tag); // Вставляем информацию о пакете в буфер данных.

                    // Skips the whole packet, header and payload, to the next one.
                    readOffset += packetInfo.TotalLength; // Переходим к следующему блоку.
                    availableLength = writeOffset - readOffset;
                }
                else
                {
                    // Resyncs on the next signature found in the unread data and drops the bytes
                    // before it.
                    int signatureOffset = BufferSearcher.IndexOf(buffer, syncBytes, readOffset, availableLength);
                    if (signatureOffset != -1)
                    {
                        readOffset = signatureOffset;
                        availableLength = writeOffset - readOffset;
                    }
                    else
                    {
                        // Ищем сигнатуру пакета.
                        bool signatureFound = false;
                        // The last sync-length bytes are kept because a signature may be split
                        // across two reads.
                        System.Buffer.BlockCopy(buffer, writeOffset - syncBytes.Length, buffer, 0, syncBytes.Length); // Оставляем в начале буфера последнюю сигнатуру пакетов, так как её может не хватить для описания условий.
                        readOffset = 0; // Читаем с начала считанных данных.
                        writeOffset = availableLength = syncBytes.Length;
                        // Searches only while a full chunk still fits; a full buffer with no
                        // signature is treated as corrupt data.
                        while (!signatureFound && (bufferCapacity - writeOffset) >= chunkSize) // Если сигнатура пакета не найдена и имеется достаточно места для дальнейшего чтения и поиска...
                        {
                            lockTaken = false; // Флаг захвата объекта синхронизации.
                            int readCounter; // Сколько байт считали из входного потока.
                            try
                            {
                                Monitor.Enter(syncRoot, ref lockTaken); // Захватываем объект синхронизации.
                                readCounter = stream.Read(buffer, writeOffset, chunkSize); // Считываем столько данных, сколько входит в часть.
                            }
                            finally
                            {
                                if (lockTaken)
                                {
                                    Monitor.Exit(syncRoot); // Освобождаем объект синхронизации.
                                }
                            }

                            if (readCounter == 0)
                            {
                                break; // Входной поток закончился.
                            }
                            writeOffset += readCounter; // Количество считанных данных.
                            availableLength = writeOffset - readOffset;
                            signatureOffset = BufferSearcher.IndexOf(buffer, syncBytes, readOffset, availableLength);
                            if (signatureOffset != -1)
                            {
                                readOffset = signatureOffset;
                                availableLength = writeOffset - readOffset;
                                signatureFound = true;
                            } // if
                        } // while
                        if (!signatureFound)
                        {
                            throw new ParsingException("Не найден следующий пакет."); // Остальные данные невалидны.
                        }
                    }
                }
            }

            // A partial packet at the tail moves to the front so the next chunk is appended after
            // it.
            if (availableLength != 0)
            {
                System.Buffer.BlockCopy(buffer, readOffset, buffer, 0, availableLength);
            }

            readOffset = 0;
            writeOffset = availableLength;
            ReserveSpace(chunkSize);
        }
    }
}
