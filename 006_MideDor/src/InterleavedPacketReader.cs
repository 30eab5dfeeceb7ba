/*
 * Splits a byte stream of $-prefixed interleaved packets into payloads and hands them to
 * per-channel handlers; each packet has one marker byte, a channel byte and a two-byte big-endian
 * length. The caller supplies the stream and a list of InterleavedChannel entries. Each entry is
 * matched by channel and by the MjpegStringId read from the packet, and its BuferNumber,
 * SkipFisrtPackage, ToConvert, ConvertNeed and BufferConvertDelegate decide what is delivered.
 * ReadInterleavedPackets runs until the stream ends, cancellation is seen or malformed data raises
 * an exception, and it writes sequence state back into the entries as it goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

public class InterleavedPacketReader
{
    /// <summary>
    /// No single read asks for more than this many bytes, although the buffer is twice as large. A
    /// payload is at most 65535 bytes by its two-byte length, so one packet always fits.
    /// </summary>
    private const int BlockReadSize = 102400;

    private Stream _clientStream;
    /// <summary>
    /// Shared with the caller: entries are searched on every packet, and their BuferNumber and
    /// SkipFisrtPackage are written back here.
    /// </summary>
    private List<InterleavedChannel> _buferParams;

    public InterleavedPacketReader(Stream stream, List<InterleavedChannel> buferParams)
    {
        _clientStream = stream;
        _buferParams = buferParams;
    }

    /// <summary>
    /// Читает поток блоками по 100 КБ, разбирает его на пакеты TCP-interleaved и передает данные пакетов известных каналов их обработчикам.
    /// Если номер пакета идет не по порядку, обработчику передается null.
    /// </summary>
    public void ReadInterleavedPackets(CancellationToken cancellationToken)
    {
        var packageLength = 0;
        var i = 0;
        bool validChanal;
        var buferNumberRecieved = (ushort)0;
        var buf = new byte[BlockReadSize * 2];
        ushort currentNumber = 0;
        bool skipConvert = true;

        int countRead;
        // Read runs before the cancellation check, so a cancel is noticed only after the next read
        // returns.
        while ((countRead = _clientStream.Read(buf, 0, BlockReadSize)) > 0 && !cancellationToken.IsCancellationRequested)
        {
            i = 0;
            while (i < countRead)
            {
                //проверяем остаток
                if (countRead - i < 4)
                {
                    // Fewer than four bytes cannot hold a full header, so the tail is moved to the
                    // start of the buffer and the next read is appended after it before parsing
                    // resumes.
                    var restBytesOnHeader = countRead - i;
                    Buffer.BlockCopy(buf, i, buf, 0, restBytesOnHeader);
                    i = 0;
                    countRead = restBytesOnHeader;

                    var countReadHeader = _clientStream.Read(buf, countRead, BlockReadSize - countRead);
                    if (countReadHeader <= 0)
                    {
                        throw new Exception("Error reading from socket 1");
                    }

                    countRead += countReadHeader;
                    continue;
                }

                // Every packet must start with 0x24; any other byte at a packet boundary ends
                // reading with an exception, since there is no resynchronisation.
                if (buf[i] == 0x24)
                {
                    i++;
                    var channel = buf[i];

                    // Unknown channels are still parsed so that their payload can be skipped.
                    validChanal = false;
                    foreach (var bufer in _buferParams)
                    {
                        if(bufer.Chanel == channel)
                        {
                            validChanal = true;
                            break;
                        }
                    }

                    // Big-endian length, e.g. bytes 0x01 0x2C give 256+44=300.
                    packageLength = (buf[i + 1] << 8) + buf[i + 2];
                    i += 3;
                    //проверяем остаток 2
                    while (countRead - i < packageLength)
                    {
                        // When the payload is not yet complete, its available bytes move to the
                        // buffer start and reads continue until packageLength bytes are present;
                        // the header is dropped because it has already been parsed.
                        var restBytesOnMjpegString = countRead - i;
                        Buffer.BlockCopy(buf, i, buf, 0, restBytesOnMjpegString);
                        i = 0;
                        countRead = restBytesOnMjpegString;

                        var countReadMjpegString = _clientStream.Read(buf, countRead, BlockReadSize - countRead);
                        if(countReadMjpegString <= 0)
                        {
                            throw new Exception("Error reading from socket 2");
                        }

                        countRead += countReadMjpegString;
                    }


                    if (validChanal)
                    {
                        // Built over the shared buffer at the payload offset; its MjpegStringId
                        // selects the matching entry below.
                        var isReadCanceled = new InterleavedPacket(buf, i, packageLength);

                        //Если такое значение получить и нужный канал есть
                        var validChanalAndMjpegString = false;
                        foreach (var bufer in _buferParams)
                        {
                            if (bufer.Chanel == channel && bufer.IdMjpegString == isReadCanceled.MjpegStringId)
                            {
                                validChanalAndMjpegString = true;
                            }
                        }
                        if (validChanalAndMjpegString)
                        {
                            currentNumber = isReadCanceled.PackageId;
                            foreach (var bufer in _buferParams)
                            {
                                if (bufer.Chanel == channel && bufer.IdMjpegString == isReadCanceled.MjpegStringId)
                                {
                                    buferNumberRecieved = bufer.BuferNumber;
                                    skipConvert = bufer.SkipFisrtPackage;
                                    break;
                                }
                            }

                            // Accepts the packet when its number directly follows the stored one;
                            // the ushort cast handles wraparound, e.g. 0 after 65535 gives 1. A
                            // set SkipFisrtPackage accepts it whatever its number.
                            if ((ushort)(currentNumber - buferNumberRecieved) == 1 || skipConvert)
                            {
                                //Нужен пакет для конвертации
                                foreach (var bufer in _buferParams)
                                {
                                    if (bufer.Chanel == channel && bufer.IdMjpegString == isReadCanceled.MjpegStringId)
                                    {
                                        byte[] arrayToConvert = null;
                                        // The stored ToConvert bytes are prepended when
                                        // ConvertNeed is false, or when it is true and this packet
                                        // was accepted through SkipFisrtPackage; the & here is a
                                        // non-short-circuit AND of two bools.
                                        if (bufer.ToConvert != null && ((bufer.ConvertNeed & skipConvert) || !bufer.ConvertNeed))
                                        {
                                            //Нужно склеить с первым пакетом
                                            arrayToConvert = new byte[isReadCanceled.LenghtArray + bufer.ToConvert.Length];
                                            Buffer.BlockCopy(bufer.ToConvert, 0, arrayToConvert, 0, bufer.ToConvert.Length);//пишем в начало БУфера, первый пакет
                                            Buffer.BlockCopy(isReadCanceled.Buffer, isReadCanceled.Start, arrayToConvert, bufer.ToConvert.Length, isReadCanceled.LenghtArray);//пишем в длинный буфер, полученный пакет
                                        }
                                        else
                                        {
                                            // The payload is copied out because later reads
                                            // overwrite buf.
                                            arrayToConvert = new byte[isReadCanceled.LenghtArray];
                                            Buffer.BlockCopy(isReadCanceled.Buffer, isReadCanceled.Start, arrayToConvert, 0, isReadCanceled.LenghtArray);//пишем в длинный буфер, полученный пакет
                                        }

                                        if (arrayToConvert != null)
                                        {
                                            if (arrayToConvert.Length > 0)
                                            {
                                                if (bufer.BufferConvertDelegate != null)
                                                {
                                                    bufer.BufferConvertDelegate(arrayToConvert, isReadCanceled.CanceledRead);
                                                }

                                            }

                                        }
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach (var bufer in _buferParams)
                                {
                                    if (bufer.Chanel == channel && bufer.IdMjpegString == isReadCanceled.MjpegStringId)
                                    {
                                        if (bufer.BufferConvertDelegate != null)
                                        {
                                            // A gap in numbering is reported to the handler as a
                                            // null array.
                                            bufer.BufferConvertDelegate(null, isReadCanceled.CanceledRead);
                                        }
                                        break;
                                    }
                                }
                            }

                            //Запоминаем предыдущие значения
                            foreach (var bufer in _buferParams)
                            {
                                if (bufer.Chanel == channel && bufer.IdMjpegString == isReadCanceled.MjpegStringId)
                                {
                                    // The stored number is updated whether or not the packet was
                                    // delivered, so after a gap the next consecutive packet is
                                    // accepted again. CanceledRead sets SkipFisrtPackage, so the
                                    // following packet is accepted whatever its number.
                                    bufer.BuferNumber = currentNumber;
                                    bufer.SkipFisrtPackage = false;
                                    if (isReadCanceled.CanceledRead)
                                    {
                                        bufer.SkipFisrtPackage = true;
                                    }
                                    break;
                                }
                            }
                        }

                    }

                    // Skips past the payload whether or not the channel was known.
                    i += packageLength;

                }
                else
                {
                    throw new Exception("Invalid heading TCP-interleaved package.");
                }
            }

        }

        // Reached after Read returns zero or less, or after cancellation. Only the first case
        // throws, because when the loop ends on cancellation countRead still holds the last
        // positive count.
        if(countRead <= 0)
        {
            throw new Exception("Error reading from socket 3");
        }
    }
}
