/*
 * Splits a byte stream into frames and raises FrameReceived for each one, with an elapsed time
 * summed from header timestamps. The stream comes in runs of at most 32 KB, and ReadMarkerSequence
 * consumes the 32-byte block before each run; a 40-byte fixed header or a payload that crosses a
 * run boundary is read in two parts around that block. ReadFrames drives the loop: ReadFixedHeader
 * reads and parses a header, which sets _payload, and then ReadPayload reads that many bytes,
 * buffers them and raises the event. Each step returns the byte position within the current run,
 * and 0 stops the loop.
 */
using System.Threading;
using Basic.Data;
using ChecksumCalculator = ByteStreamBuffer;
using MideDor.DevCon.GarvoLix.Models.GarvoLix_R04_08_LB.Archive.ArchiveException;

using System;
using System.IO;

public class TimedFrameReader
{
    /// <summary>
    /// Fixed header length; the packet size stored in the header includes these 40 bytes.
    /// </summary>
    private const int _fixedHeaderSize = 40;
    private const int _maxPayloadSize = 32 * 1024;
    private const int _maxSignificantHeaderSize = 32;

    private readonly Stream _stream;
    /// <summary>
    /// Payload length from the last fixed header, excluding the header itself.
    /// </summary>
    private int _payload;
    /// <summary>
    /// Running sum of timestamp intervals; ReadFrames does not reset it.
    /// </summary>
    private TimeSpan _time;
    private int _timestamp;
    /// <summary>
    /// Sequence number from the previous header, or null until the first header of a ReadFrames
    /// call.
    /// </summary>
    private uint? _numSequence;
    private bool _firstPacket;

    private readonly byte[] _significantHeader = new byte[_maxSignificantHeaderSize];
    private readonly byte[] _fixedHeader = new byte[_fixedHeaderSize];
    /// <summary>
    /// Holds one payload; ProcessFixedHeader rejects sizes larger than these 64 KB.
    /// </summary>
    private readonly byte[] _permanentPayload = new byte[64 * 1024];

    private readonly ChecksumCalculator _lastPayloadIntervalBuffer = new ChecksumCalculator(10);

    public TimedFrameReader(Stream stream)
    {
        _stream = stream;
    }

    public void ReadFrames(CancellationToken stopToken)
    {
        try
        {
            ReadMarkerSequence();
        }
        catch (EndOfFileException)
        {
            return;
        }
        int totalBytes = 0;
        _firstPacket = true;
        _numSequence = null;

        while (!stopToken.IsCancellationRequested)
        {
            int toRead;

            // Reads a whole header only if it fits in the current run; e.g. at totalBytes 32760
            // only 8 bytes remain before the next marker block, so toRead is 8.
            if (totalBytes + _fixedHeaderSize <= _maxPayloadSize)
                toRead = _fixedHeaderSize;
            else
                toRead = _maxPayloadSize - totalBytes;

            int numRead = ReadFixedHeader(toRead, totalBytes);
            if (numRead == 0)
                break;

            if ((totalBytes = ReadPayload(numRead)) == 0)
                break;
        }
    }

    private int ReadFixedHeader(int bytesToRead, int totalBytes)
    {
        StreamHelper.ReadFully(_stream, _fixedHeader, 0, bytesToRead);
        int newPayloadStartIndex = totalBytes + bytesToRead;

        // Header bytes lying after the marker block; in the example above diff is 32, those bytes
        // land at _fixedHeader offset 8, and the run position becomes 32.
        int diff = _fixedHeaderSize - bytesToRead;

        if (diff != 0)
        {
            try
            {
                ReadMarkerSequence();
            }
            catch (EndOfFileException)
            {
                return 0;
            }

            // Дочитываем остаток от заголовка фиксированной длины
            StreamHelper.ReadFully(_stream, _fixedHeader, _fixedHeaderSize - diff, diff);
            newPayloadStartIndex = diff;
        }
        
        ProcessFixedHeader(_fixedHeader);
        return newPayloadStartIndex;
    }

    private int ReadPayload(int numRead)
    {
        // A payload that crosses the run boundary is first read only up to 32768; e.g. numRead 40
        // with _payload 40000 reads 32728 bytes now and 7272 after the next marker block.
        if (numRead + _payload <= _maxPayloadSize)
        {
            return ReadSignificantHeaderAndPayload(_payload, numRead);
        }

        return ReadSignificantHeaderAndPayload(_maxPayloadSize - numRead, numRead);
    }

    private int ReadSignificantHeaderAndPayload(int payload, int totalBytesRead)
    {
        StreamHelper.ReadFully(_stream, _permanentPayload, 0, payload);

        int newTotalBytesRead = totalBytesRead + payload;

        // Поле оставшихся данных для чтения
        int remainingLength = _payload - payload;

        while (remainingLength != 0)
        {
            try
            {
                ReadMarkerSequence();
            }
            catch (EndOfFileException)
            {
                return 0;
            }

            // Максимальный размер порции считывания не должен превышать _maxPayloadSize
            var toRead = _maxPayloadSize < remainingLength ? _maxPayloadSize : remainingLength;
            // Position in the new run; after the last part it equals the bytes read since the last
            // marker block, which is 7272 in the example.
            newTotalBytesRead = remainingLength;

            // Дочитываем поток байтов значимых данных
            StreamHelper.ReadFully(_stream, _permanentPayload, _payload - remainingLength, toRead);

            remainingLength -= toRead;
        }

        // The whole payload, including parts read after marker blocks, is appended before the
        // event is raised.
        _lastPayloadIntervalBuffer.Append(_permanentPayload, 0, _payload);
        OnFrameReceived(_lastPayloadIntervalBuffer.GetChunk(), _time);

        return newTotalBytesRead;
    }

    /// <summary>
    /// Обработка нумерации кадров видеопотока
    /// </summary>
    private void VideoDataNumSequenceBytesWork(byte[] significantHeader)
    {
        var numSequence = ((BigEndianReader)BigEndianReader.Instance()).ReadUInt32(significantHeader, 8);

        if (_numSequence != null)
        {
            // A sequence gap is only logged, and reading continues.
            if (numSequence - _numSequence != 1)
                Logger.LogError(
                    string.Format("Нарушение последовательности кадров, предыдущее значение {0}, текущее значение {1}",
                        _numSequence, numSequence));
        }

        _numSequence = numSequence;
    }

    private void PackLengthTicksBytesWork(byte[] fixedHeader)
    {
        // The first header sets the base timestamp, so its interval is 0.
        if (_firstPacket)
        {
            // Чтение таймштампа
            _timestamp = ((BigEndianReader)BigEndianReader.Instance()).ReadUInt16(fixedHeader, 20);
            _firstPacket = false;
        }

        var currentTimestamp = ((BigEndianReader)BigEndianReader.Instance()).ReadUInt16(fixedHeader, 20);

        // Таймштамп измеряется в миллисекундах
        var timeinterval = TimeSpan.FromMilliseconds((ushort)(currentTimestamp - _timestamp));

        _timestamp = currentTimestamp;

        _time += timeinterval;
    }

    public event EventHandler<FrameReceivedEventArgs> FrameReceived;

    protected virtual void OnFrameReceived(ByteDataChunk chunk, TimeSpan elapsed)
    {
        // Copying the delegate keeps the null check and the call on the same subscriber list.
        EventHandler<FrameReceivedEventArgs> handler = FrameReceived;

        if (handler == null) return;

        var eventArgs = new FrameReceivedEventArgs
        {
            Chunk = chunk,
            Elapsed = elapsed
        };

        handler(this, eventArgs);
    }

    private void ProcessFixedHeader(byte[] fixedHeader)
    {
        // When byte 4 is 0xFC, the 8 header bytes from offset 32 are buffered ahead of the
        // payload.
        if (fixedHeader[4] == 0xFC)
        {
            _lastPayloadIntervalBuffer.Append(fixedHeader, _maxSignificantHeaderSize, 8);
        }

        // Bytes 12 to 15 hold the big-endian packet size including the header; e.g. 1040 gives a
        // 1000-byte payload.
        var payload = ((BigEndianReader)BigEndianReader.Instance())
            .ReadInt32(fixedHeader, 12) - _fixedHeaderSize; // Размер пакета

        if (payload < 0 || payload > _permanentPayload.Length)
            throw new InvalidDataException(string.Format("Недопустимый размер пакета: {0}", payload));

        _payload = payload;

        // The sequence number is read from offset 8 and the 16-bit timestamp from offset 20.
        VideoDataNumSequenceBytesWork(fixedHeader);
        PackLengthTicksBytesWork(fixedHeader);
    }

    private void ReadMarkerSequence()
    {
        var b = new byte[] { 0xbb, 0x11, 0xee };
        var b2 = new byte[] { 0xb1, 0, 0, 0, 0, 0, 0, 0, 0x08, 0xff };

        // Consumes one 32-byte block, and a second block if the first holds the longer pattern; if
        // the block then holds the three-byte pattern, EndOfFileException is thrown, and every
        // caller turns it into a stop.
        StreamHelper.ReadFully(_stream, _significantHeader, 0, _maxSignificantHeaderSize);
        if (ByteSearch.IndexOf2(_significantHeader, b2, 0, b2.Length) != -1)
        {
            StreamHelper.ReadFully(_stream, _significantHeader, 0, _maxSignificantHeaderSize);
        }
        if (ByteSearch.IndexOf2(_significantHeader, b, 0, b.Length) != -1)
        {
            throw new EndOfFileException();
        }
    }
}

public class FrameReceivedEventArgs : EventArgs
{
    public ByteDataChunk Chunk;
    public TimeSpan Elapsed;
}
