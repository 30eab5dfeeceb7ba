/*
 * Bundles one frame's channel, flags, timestamp, payload and key-frame flag with a callback taking
 * bytes and a key flag, for handing work to another thread. Sequence stays 0 unless set later, and
 * IsActive starts true.
 */
using System;
using Gardalor.Frames;

/// <summary>
/// Данные кадра для обработки в другом потоке.
/// </summary>
public class PendingFrameRecord
{
    public ushort Sequence;
    public byte Channel;
    public byte Flags;
    public int Timestamp;
    public byte[] Data;
    public bool IsKeyFrame;
    public Action<byte[], bool> Callback;
    public bool IsActive = true;

    public PendingFrameRecord(byte channel, byte flags, int timestamp, byte[] data, bool isKeyFrame, Action<byte[], bool> callback)
    {
        Channel = channel;
        Flags = flags;
        Timestamp = timestamp;
        Data = data;
        IsKeyFrame = isKeyFrame;
        Callback = callback;
    }
}
