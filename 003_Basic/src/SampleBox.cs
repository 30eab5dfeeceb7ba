/// <summary>
/// Holds a record of type BoxType.AvcC made of four single-byte fields, a size code and two lists
/// of length-prefixed byte arrays. The stream constructor copies the whole body into Payload,
/// rewinds to the body start and parses the same bytes field by field. Write emits the fields in
/// that same order. The list constructor starts Size at 15, the 8-byte header plus seven fixed body
/// bytes, and adds each entry's two length bytes and data.
/// </summary>
public class SampleBox : Box2 {
    public const byte TagB = 66;
    public const byte TagX = 88;
    public const byte TagD = 100;
    public const byte TagN = 110;
    public const byte TagZ = 122;
    public const byte TagHigh = 144;
    public const byte TagM = 77;
    private byte _scope;
    private byte _depth;
    private byte _slot;
    private byte _channel;
    private byte _sizeCode;
    private System.Collections.Generic.List<byte[]> _trailerEntries;
    private byte[] _payload;
    private System.Collections.Generic.List<byte[]> _headerEntries;
    public SampleBox() : base(15u, BoxType.AvcC) {
        Channel = 1;
        Slot = 0;
        Depth = 0;
        Scope = 0;
        SizeCode = 0;
        HeaderEntries = new System.Collections.Generic.List<byte[]>();
        TrailerEntries = new System.Collections.Generic.List<byte[]>();
    }
    public SampleBox(uint size, BoxStream stream) : base(size, BoxType.AvcC) {
        // Saved so the stream can return to the body start after the raw copy into Payload.
        long start = stream.Position;
        if (size > (uint)MaxBufferSize) {
            throw new System.IO.InvalidDataException("Box size exceeds the maximum buffer size.");
        }
        // Assumes an 8-byte header. A size under 8 gives a negative length, which the array
        // allocation rejects with an exception.
        Payload = new byte[(int)size - 8];
        stream.ReadBytes(Payload, Payload.Length);
        stream.Seek(start);
        Channel = stream.ReadUInt8();
        Slot = stream.ReadUInt8();
        Scope = stream.ReadUInt8();
        Depth = stream.ReadUInt8();
        byte flags = stream.ReadUInt8();
        // The size code is the low two bits plus one, so it always lies in 1 to 4, for example
        // 0xFF gives 3 + 1 = 4.
        SizeCode = (byte)(1 + (flags & 3));
        // Only the low five bits count, so at most 31 header entries are read.
        byte headerCount = (byte)(stream.ReadUInt8() & 31);
        HeaderEntries = new System.Collections.Generic.List<byte[]>((int)headerCount);
        byte trailerCount;
        for (uint i = 0u; i < headerCount; i++) {
            // Each entry carries a 16-bit length prefix, so one entry holds at most 65535 bytes.
            byte[] entry = new byte[(int)stream.ReadUInt16()];
            stream.ReadBytes(entry, entry.Length);
            HeaderEntries.Add(entry);
        }
        trailerCount = stream.ReadUInt8();
        TrailerEntries = new System.Collections.Generic.List<byte[]>();
        for (uint j = 0u; j < trailerCount; j++) {
            byte[] entry = new byte[(int)stream.ReadUInt16()];
            stream.ReadBytes(entry, entry.Length);
            TrailerEntries.Add(entry);
        }
    }
    public SampleBox(byte channel, byte slot, byte depth, byte scope, byte sizeCode, System.Collections.Generic.List<byte[]> headerEntries, System.Collections.Generic.List<byte[]> trailerEntries) : base(15u, BoxType.AvcC) {
        Channel = channel;
        Slot = slot;
        Depth = depth;
        Scope = scope;
        SizeCode = sizeCode;
        int i = 0;
        HeaderEntries = new System.Collections.Generic.List<byte[]>();
        i = 0;
        for (; i < headerEntries.Count; i++) {
            HeaderEntries.Add(headerEntries[i]);
            // For example, one 4-byte header entry and no trailer entries give a Size of 15 + 6 =
            // 21.
            Size = Size + (uint)(2 + headerEntries[i].Length);
        }
        TrailerEntries = new System.Collections.Generic.List<byte[]>();
        i = 0;
        for (; i < trailerEntries.Count; i++) {
            TrailerEntries.Add(trailerEntries[i]);
            Size = Size + (uint)(2 + trailerEntries[i].Length);
        }
    }
    public override void Write(BoxStream stream) {
        stream.WriteUInt8(Channel);
        stream.WriteUInt8(Slot);
        stream.WriteUInt8(Scope);
        stream.WriteUInt8(Depth);
        // 252 sets the upper six bits. If SizeCode is outside 1 to 4, the low bits stay zero and
        // the next assignment resets SizeCode to 1, as happens for the default constructor's 0.
        byte flags = 252;
        if (SizeCode >= 1 && SizeCode <= 4) {
            flags |= (byte)(SizeCode - 1);
        }
        stream.WriteUInt8(flags);
        SizeCode = (byte)(1 + (flags & 3));
        // The count is masked to five bits and written with the top three bits set, so 33 entries
        // would write a count of 1 and only the first entry.
        byte headerCount = (byte)(HeaderEntries.Count & 31);
        stream.WriteUInt8((byte)(224 | headerCount));
        byte trailerCount;
        for (int i = 0; i < headerCount; i++) {
            ushort length = (ushort)HeaderEntries[i].Length;
            stream.WriteUInt16(length);
            stream.WriteBytes(HeaderEntries[i], length);
        }
        // The count is cast to a byte, so 256 entries would be written as 0.
        trailerCount = (byte)TrailerEntries.Count;
        stream.WriteUInt8(trailerCount);
        for (int j = 0; j < trailerCount; j++) {
            ushort length = (ushort)TrailerEntries[j].Length;
            stream.WriteUInt16(length);
            stream.WriteBytes(TrailerEntries[j], length);
        }
    }
    public byte Scope {
        get {
            return _scope;
        }
        private set {
            _scope = value;
        }
    }
    public byte Depth {
        get {
            return _depth;
        }
        private set {
            _depth = value;
        }
    }
    public byte Slot {
        get {
            return _slot;
        }
        private set {
            _slot = value;
        }
    }
    public byte Channel {
        get {
            return _channel;
        }
        private set {
            _channel = value;
        }
    }
    public byte SizeCode {
        get {
            return _sizeCode;
        }
        private set {
            _sizeCode = value;
        }
    }
    public System.Collections.Generic.List<byte[]> TrailerEntries {
        get {
            return _trailerEntries;
        }
        private set {
            _trailerEntries = value;
        }
    }
    public byte[] Payload {
        get {
            return _payload;
        }
        private set {
            _payload = value;
        }
    }
    public System.Collections.Generic.List<byte[]> HeaderEntries {
        get {
            return _headerEntries;
        }
        private set {
            _headerEntries = value;
        }
    }
}
