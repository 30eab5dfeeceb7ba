/// <summary>
/// Holds one outgoing or queued unit: channel, kind, timestamp, data bytes and a reliability flag,
/// plus a completion callback taking bytes and a flag. IsActive starts true, and the constructor
/// leaves SequenceNumber at zero.
/// </summary>
public class InterleavedPacket {
    public ushort SequenceNumber;
    public byte Channel;
    public byte Kind;
    public int Timestamp;
    public byte[] Data;
    public bool IsReliable;
    public System.Action<byte[], bool> OnCompleted;
    public bool IsActive = true;

    public InterleavedPacket(byte channel, byte kind, int timestamp, byte[] data, bool isReliable, System.Action<byte[], bool> onCompleted) {
        Channel = channel;
        Kind = kind;
        Timestamp = timestamp;
        Data = data;
        IsReliable = isReliable;
        OnCompleted = onCompleted;
    }
}
