using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Sockets;

using System.Runtime.Serialization.Json;
#if V3
using MacroscopSDK;
#endif

/*
Будем писать наш самодельный RTSP-клиент
Клиент продвинутый, могут быть и другие устройства в том же инлив-сеансе
*/

public class InterleavedStreamReader: InterleavedPacketReader3
{
    private Action<byte[]> h264Handler; ///< Функция обработки данных H.264, полученных из RTP
    private bool addStartCode; ///< Добавлять или нет стартовый код NAL-юнита
    ///<summary>Проинициализировать переменные</summary>
    ///<param name='stream'>Поток для чтения из сокета</param>
    ///<param name='channels'>Массив пар ID-Канала для прослушивания</param>
    ///<param name='handler'>Функция обработки данных H.264, полученных из RTP</param>
    ///<param name='startCode'>Добавлять или нет стартовый код NAL-юнита(Заменить выравнивание MTU)</param>
    public InterleavedStreamReader(Stream stream, List<PendingFrameRecord> channels, Action<byte[]> handler, bool startCode):base(stream, channels)
    {
        addStartCode = startCode;
        SourceStream = stream;
        h264Handler = handler;
    }
    ///<summary>Заюзать поток для получения пакетов TCP Interleaved</summary>
    public void ReadInterleavedPackets()
    {
        int packetLength = 0, position = 0;
        bool channelFound = false;
        ushort lastSequence = 0;
        byte[] buffer = new byte[204800];
        ushort sequence = 0;
        bool isFirst = true;
        int bytesRead = 0;

        // Цикл чтения и буферизации из сокета
        while ((bytesRead = SourceStream.Read(buffer,0, ReadBufferSize)) > 0)
        {
            position = 0;
            while (position < bytesRead)
            {
                while(bytesRead - position < 4)
                {
                    // Копирование начала буфера, если там след.пакет
                    int remaining = bytesRead - position;
                    Buffer.BlockCopy(buffer,position,buffer,0, remaining);
                    position = 0;
                    bytesRead = remaining;
                    int readCount = SourceStream.Read(buffer,bytesRead, ReadBufferSize-bytesRead);
                    if (readCount <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 1");
                    }
                    bytesRead += readCount;
                }
                if(buffer[position] == 0x24)
                {
                    position++;
                    // Это Interleaved
                    byte channelId = buffer[position];
                    channelFound = false;
                    foreach(PendingFrameRecord record in Channels)
                    {
                        if(record.Channel == channelId)
                        {
                            channelFound = true;
                            break;
                        }
                    }
                    packetLength = (buffer[position+1]<<8) | buffer[position+2];
                    position += 3;
                    while(bytesRead - position < packetLength)
                    {
                        // Копирование начала буфера, если там след.пакет
                        int remaining = bytesRead - position;
                        Buffer.BlockCopy(buffer,position,buffer,0, remaining);
                        position = 0;
                        bytesRead = remaining;
                        int readCount = SourceStream.Read(buffer,bytesRead, ReadBufferSize-bytesRead);
                        if(readCount <= 0)
                        {
                            throw new Exception("Ошибка чтения из сокета 2");
                        }
                        bytesRead += readCount;
                    }
                    if(channelFound)
                    {
                        // Проверка на RTP-пакет
                        RtpPacket11 packet = new RtpPacket11(buffer, position, packetLength);
                        bool payloadMatched = false;
                        foreach(PendingFrameRecord record in Channels)
                        {
                            if(record.Channel == channelId && record.Timestamp == packet.PayloadType)
                            {
                                payloadMatched = true;
                                break;
                            }
                        }
                        if(payloadMatched)
                        {
                            // Грузим данные
                            sequence = packet.SequenceNumber;
                            foreach(PendingFrameRecord record in Channels)
                            {
                                if(record.Channel == channelId && record.Timestamp == packet.PayloadType)
                                {
                                    lastSequence = record.Sequence;
                                    isFirst = record.IsActive;
                                    break;
                                }
                            }
                            // Если номер корректен или первый старт еще не прошел
                            if((ushort)(sequence - lastSequence) == 1 | isFirst)
                            {
                                // Проверка на последний пакет из возможных многих для отправки
                                foreach(PendingFrameRecord record in Channels)
                                {
                                    if(record.Channel == channelId && record.Timestamp == packet.PayloadType)
                                    {
                                        // Отправка в обработчик RTP
                                        byte[] payload = null;
                                        if(record.Data != null)
                                        {
                                            if(record.IsKeyFrame & isFirst || !record.IsKeyFrame)
                                            {
                                                payload = new byte[packet.PayloadLength+record.Data.Length];
                                                Buffer.BlockCopy(record.Data,0,payload,0,record.Data.Length);
                                                Buffer.BlockCopy(packet.RawData, packet.PayloadOffset,payload,record.Data.Length,packet.PayloadLength);
                                            }
                                        }
                                        if(payload == null)
                                        {
                                            payload = new byte[packet.PayloadLength];
                                            Buffer.BlockCopy(packet.RawData, packet.PayloadOffset,payload,0,packet.PayloadLength);
                                        }
                                        if(payload != null && payload.Length > 0)
                                        {
                                            // Отправляем только с данными
                                            if(record.Callback != null) record.Callback(payload, packet.Marker);
                                        }
                                        // Отправим IDR    
                                        if(packet.HasExtension && addStartCode)
                                        {
                                            h264Handler(packet.ExtensionData);
                                        }
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach(PendingFrameRecord record in Channels)
                                {
                                    if(record.Channel == channelId && record.Timestamp == packet.PayloadType)
                                    {
                                        // Сбрасываем поток, чтобы начал заново
                                        if (record.Callback != null)
                                            record.Callback(null, packet.Marker);
                                        if(packet.HasExtension && addStartCode)
                                        {
                                           h264Handler(packet.ExtensionData);
                                        }
                                        break;
                                    }
                                }
                            }
                            foreach(PendingFrameRecord record in Channels)
                            {
                                // Поиск для записи
                                if(record.Channel == channelId && record.Timestamp == packet.PayloadType)
                                {
                                    record.Sequence = sequence;
                                    record.IsActive = false;
                                    if(packet.Marker)
                                    {
                                        record.IsActive = true;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    position += packetLength;
                }else throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
            }
        }
        if(bytesRead <= 0)
        {
            throw new Exception("Ошибка чтения из сокета 3");
        }
    }
}
