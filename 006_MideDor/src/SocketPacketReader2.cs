/*
 * Reads a byte stream packet by packet, passing incoming data through a SignatureScanner that
 * removes an eight-byte pattern with two wildcard bytes. Once at least ReservedBytes are buffered,
 * the search callback decodes a header at BaseOffset. A header whose Data equals the expected
 * signature is checked, its whole packet is read in, and the packet goes to the process callback.
 * Otherwise the reader resynchronises by searching for the signature, first in buffered data and
 * then in fresh reads.
 */
using System;
using System.IO;
using System.Threading;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Audio;

public class SocketPacketReader2 : FrameBuffer
{
    private byte[] _Signature;
    private SignatureScanner _Parser;
    private bool _updatestream;
    private Func<byte[], int, int, SignatureInfo> _SearchSignature;
    private Action<byte[], int, int, int, byte> _Process;
    public SocketPacketReader2(Stream src, Func<byte[], int, int, SignatureInfo> ss, Action<byte[], int, int, int, byte> pr, int maxDataEnqueueLength, byte[] signature) :
        base(src)
    {
        _SearchSignature = ss;
        _Process = pr;
        ReservedBytes = maxDataEnqueueLength;
        _Signature = signature;
    }
    public void Stop()
    {
        // Checked only after a packet has gone to the process callback, so ReadPackets returns at
        // the next packet boundary.
        _updatestream = true;
    }

    public virtual void ReadPackets(CancellationToken cancel)
    {
        _Parser = new SignatureScanner(new int[] { 0, 0, 0xffff, 0xffff, 0, 0, 0, 0x14 }, ReadFully);
        SignatureInfo info = null;
        int count = 0;
        while (!cancel.IsCancellationRequested)
        {
            count = ReadFromStream(_Parser, 100);
            if (count < 0) { throw new Exception("Ошибка чтения из сокета 1"); }
            if (LastReadCount < ReservedBytes) { continue; }
            while (LastReadCount >= ReservedBytes)
            {
                info = _SearchSignature(Buffer, BaseOffset, LastReadCount);
                if (info.Data != null && ByteSearch.ArrayEquals(info.Data, _Signature))
                {
                    // Sizes must fit the buffer and the payload must lie within the consumed
                    // bytes, or the packet is rejected.
                    if (info.ConsumedCount <= 0 || info.ConsumedCount > BufferCapacity || info.PayloadLength < 0 || info.PayloadLength > info.ConsumedCount)
                    {
                        throw new Exception("Неверный размер пакета.");
                    }
                    while (LastReadCount < info.ConsumedCount)
                    {
                        // With under 100 bytes of room left, unconsumed data moves to the buffer
                        // start so the next 100-byte read fits.
                        if (BufferCapacity - WriteOffset < 100)
                        {
                            Array.Copy(Buffer, BaseOffset, Buffer, 0, LastReadCount);
                            BaseOffset = 0;
                            WriteOffset = LastReadCount;
                        }
                        count = ReadFromStream(_Parser, 100);
                        if (count < 0) { throw new Exception("Ошибка чтения из сокета 2"); }
                    }
                    // The consumed count is added to BaseOffset before the callback, so the offset
                    // passed is the one just past those bytes.
                    BaseOffset += info.ConsumedCount;
                    LastReadCount = WriteOffset - BaseOffset;
                    _Process(Buffer, BaseOffset, info.PayloadLength, info.ConsumedCount, info.Flags);
                    if (_updatestream) { return; }
                }
                else
                {
                    int k = ByteSearch.IndexOf(Buffer, _Signature, BaseOffset, LastReadCount);
                    if (k != -1)
                    {
                        BaseOffset = k; LastReadCount = WriteOffset - BaseOffset;
                        continue;
                    }
                    bool b = false;
                    // Keeps the last signature-length bytes, so a signature cut off at the buffer
                    // end can still be found once the following bytes arrive.
                    Array.Copy(Buffer, WriteOffset - _Signature.Length, Buffer, 0, _Signature.Length);
                    BaseOffset = 0; WriteOffset = LastReadCount = _Signature.Length;
                    // Resync reads go straight to SourceStream, bypassing the scanner, in 100-byte
                    // steps until the signature turns up, the stream ends or the buffer fills.
                    while (!b && BufferCapacity - WriteOffset >= 100)
                    {
                        count = SourceStream.Read(Buffer, WriteOffset, 100);
                        if (count <= 0) { break; }
                        WriteOffset += count;
                        LastReadCount = WriteOffset - BaseOffset;
                        k = ByteSearch.IndexOf(Buffer, _Signature, BaseOffset, LastReadCount);
                        if (k != -1) { BaseOffset = k; LastReadCount = WriteOffset - BaseOffset; b = true; }
                    }
                    if (!b)
                    {
                        throw new Exception("Не найден следующий пакет.");
                    }
                }
            }
            // Remaining bytes move to the buffer start before the next outer read.
            if (LastReadCount != 0) { Array.Copy(Buffer, BaseOffset, Buffer, 0, LastReadCount); }
            BaseOffset = 0; WriteOffset = LastReadCount;
            EnsureCapacity(100);
        }
    }
}
