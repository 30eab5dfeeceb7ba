/*
 * Splits an RTSP interleaved TCP byte stream into '$'-framed packets, matches each packet to an
 * InterleavedChannel by channel byte and SSRC, and hands its payload to that channel's delegate.
 * ReadPackets blocks on the stream and keeps per-channel state (last packet number and
 * end-of-frame flag) on the channel objects themselves. A packet out of sequence is reported to
 * the delegate as null instead of data.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;

public class RtspInterleavedReader
{
    /// <summary>
    /// Every Read fills the buffer up to at most this many bytes in total. That covers the largest
    /// frame: 4 header bytes plus a 16-bit size of at most 65535.
    /// </summary>
    const int transfer_buffer_size = 102400;               // 100K
    Stream st_strm;         // Исходный входной поток        

    /// <summary>
    /// The list comes from the caller; ReadPackets writes CurrentFrameNumber and bEndOfFrame into
    /// these objects.
    /// </summary>
    List<InterleavedChannel> m_LsSubsStrm;

    public RtspInterleavedReader(Stream strm, List<InterleavedChannel> LsSubssStrms)
    {
        this.st_strm = strm;            
        this.m_LsSubsStrm = LsSubssStrms;
    }

    /// <summary>
    /// Runs until reading fails. A zero-byte read ends the outer loop with ReadBytes at 0, so the
    /// final check throws; a bad marker byte or a failed read inside the loop also throws.
    /// </summary>
    public void ReadPackets()
    {

        int skip = 0;
        bool processMessage = false;
        ushort FrameNumber = 0, PacketNumber = 0;
        bool oldPacket = true;

        // Переменная, которая отражает количество байт в буфере
        int ReadBytes;
        // Выделяем буффер для хранения полученных данных
        byte[] array = new byte[2 * transfer_buffer_size];

        // Читаем данные из polling потока
        while ((ReadBytes = st_strm.Read(array, 0, transfer_buffer_size)) > 0)
        {
            skip = 0;

            while (skip < ReadBytes)
            {
                // A header needs 4 bytes ('$', channel, two length bytes). With fewer left, the
                // tail is moved to the start of the buffer and more data is read in after it.
                if (ReadBytes - skip < 4)
                {
                    int off = ReadBytes - skip;

                    Buffer.BlockCopy(array, skip, array, 0, off);
                    skip = 0;
                    ReadBytes = off;

                    // читаем ещё
                    int sz = st_strm.Read(array, ReadBytes, transfer_buffer_size - ReadBytes);
                    if (sz <= 0) throw new Exception("Ошибка чтения из сокета 1");
                    ReadBytes += sz;
                    continue;
                }

                if (array[skip] == (byte)0x24) // '$'
                {
                    skip++;
                    
                    // The header of a channel that is not in the list is still parsed, so its
                    // payload can be skipped.
                    byte chan = array[skip];

                    processMessage = false;
                    foreach (InterleavedChannel ss in m_LsSubsStrm)
                    {
                        if (ss.MediaInterleaveChannel == chan)
                        {
                            processMessage = true;
                            break;
                        }
                    }

                    // The length is big-endian: bytes 0x05 0xDC give 256*5+220 = 1500 payload
                    // bytes.
                    int size = 256 * ((int)array[skip+1]) + ((int)array[skip + 2]);
                    skip += 3;

                    // Until the whole payload is buffered, the unread part is shifted to offset 0
                    // and topped up from the stream; skip then points at the payload start.
                    while (ReadBytes - skip < size)
                    {
                        int off = ReadBytes - skip;

                        Buffer.BlockCopy(array, skip, array, 0, off);

                        skip = 0;

                        ReadBytes = off;

                        int sz = st_strm.Read(array, ReadBytes, transfer_buffer_size - ReadBytes);

                        if (sz <= 0) throw new Exception("Ошибка чтения из сокета 2");

                        ReadBytes += sz;
                    }

                    if (processMessage)
                    {
                        // Channels are matched on both the channel byte and SSRC, since several
                        // StreamType values can share one channel byte.
                        InterleavedPacket rtp_hdr = new InterleavedPacket(array, skip, size);

                        foreach (InterleavedChannel ss in m_LsSubsStrm)
                        {
                            if (ss.MediaInterleaveChannel == chan && 
                                ss.StreamType == rtp_hdr.SSRC)
                            {
                                PacketNumber = rtp_hdr.MCUPacketNumber;

                                // Нашли соответствующую структуру InterleavedChannel
                                // Запомним номер последнего обработанного пакета и 
                                // признак конца кадра
                                foreach (InterleavedChannel ss1 in m_LsSubsStrm)
                                {
                                    if (ss1.MediaInterleaveChannel == chan &&
                                        ss1.StreamType == rtp_hdr.SSRC)
                                    {
                                        FrameNumber = ss1.CurrentFrameNumber;
                                        oldPacket = ss1.bEndOfFrame;

                                        break;
                                    }
                                }

                                // Если номер текущего пакета на 1 больше номера последнего 
                                // обработанного пакета или пакет является первым или 
                                // новым (выставленн EXT Bit, например после потери пакета или после старого пакета)
                                // то его нужно обработать
                                if ((ushort)(PacketNumber - FrameNumber) ==  1 || oldPacket)
                                {
                                    foreach (InterleavedChannel ss1 in m_LsSubsStrm)
                                    {
                                        if (ss1.MediaInterleaveChannel == chan &&
                                            ss1.StreamType == rtp_hdr.SSRC)
                                        {
                                            byte[] buff;

                                            // Without NewMPEG, the channel's RtpHeader is
                                            // prepended to every accepted payload; with NewMPEG,
                                            // only to the first packet after a frame end.
                                            if (ss1.RtpHeader != null && 
                                                (ss1.NewMPEG && oldPacket || !ss1.NewMPEG))
                                            {
                                                // Добавляем RTP_Header, если задан
                                                buff = new byte[rtp_hdr.RTPpacketSize + ss1.RtpHeader.Length];
                                                Buffer.BlockCopy(ss1.RtpHeader, 0, buff, 0, ss1.RtpHeader.Length);
                                                Buffer.BlockCopy(rtp_hdr.bHeader, rtp_hdr.RTPHeadersize, buff, ss1.RtpHeader.Length, rtp_hdr.RTPpacketSize);
                                            }
                                            else {
                                                // Заполняем буфер данными 
                                                buff = new byte[rtp_hdr.RTPpacketSize];
                                                Buffer.BlockCopy(rtp_hdr.bHeader, rtp_hdr.RTPHeadersize, buff, 0, rtp_hdr.RTPpacketSize);
                                            }

                                            // Если нет подписчиков на этот канал - данные не передаются 
                                            if (ss1.m_dgDataRecv != null && buff != null && buff.Length != 0)
                                            {
                                                ss1.m_dgDataRecv(buff, rtp_hdr.X);
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Очищаем все буфферы для последующей 
                                    // обработки следующих пакетов
                                    foreach (InterleavedChannel ss1 in m_LsSubsStrm)
                                    {
                                        if (ss1.MediaInterleaveChannel == chan &&
                                            ss1.StreamType == rtp_hdr.SSRC)
                                        {
                                            if (ss1.m_dgDataRecv != null)
                                            {
                                                // A gap is passed to the delegate as null, with the
                                                // packet's X flag still attached.
                                                ss1.m_dgDataRecv(null, rtp_hdr.X);
                                            }
                                            break;
                                        }
                                    }
                                }

                                foreach (InterleavedChannel ss1 in m_LsSubsStrm)
                                {
                                    if (ss1.MediaInterleaveChannel == chan &&
                                        ss1.StreamType == rtp_hdr.SSRC)
                                    {
                                        // Сохраняем номер обработанного пакета
                                        ss1.CurrentFrameNumber = PacketNumber;
                                        // Если пропущен пакет - новые данные не будут обработны, 
                                        // пока не будет найден первый пакет 
                                        ss1.bEndOfFrame = true;

                                        if (!rtp_hdr.X)
                                        {
                                            ss1.bEndOfFrame = false;
                                        }
                                        break;
                                    }
                                }
                                // Узнали все что надо о пакете - 
                                // нет смысла бегать по дальше по списку 
                                break;
                            } // если пакет нужен
                        } // Цикл по всем потокам 
                    } // Если есть подписка на канал
                    // Moves past the payload whether or not any channel used it.
                    skip += size;
                }
                else
                {
                    // Any byte other than '$' at a frame start ends reading; the reader does not
                    // search forward for the next marker.
                    throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                }
            }
        } // while read data
        
        // Reached only after Read returned 0 or less, so this always throws.
        if (ReadBytes <= 0) throw new Exception("Ошибка чтения из сокета 3");
    } // ReadPackets
}
