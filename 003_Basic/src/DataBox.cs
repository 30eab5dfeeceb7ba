/*
 * Reads and writes a box whose body is a 32-bit timescale, a 32-bit duration and raw payload
 * bytes. The stream constructor sizes the payload from the box length, while the other constructor
 * derives the length from the payload so WriteBody output matches it.
 */
using System;

/// <summary>
/// Box that holds a timescale, a duration and raw payload bytes.
/// </summary>
public class DataBox : Mp4Box
{
    private byte[] _data;
    private UInt32 _timescale;
    private UInt32 _duration;

    /// <summary>
    /// Read from stream Ctor.
    /// </summary>
    public DataBox(UInt32 length, BoxStream stream)
        : base(length, Mp4BoxTypes.EightByteDataLengthType)
    {
        _timescale = stream.ReadUInt32();
        _duration = stream.ReadUInt32();
        // The length counts an 8-byte box header plus 8 bytes of timescale and duration; e.g.
        // length 40 leaves a 24-byte payload.
        _data = new Byte[(int)length - 8 - 8];
        stream.ReadAllBytes(_data, _data.Length);
    }

    public DataBox(UInt32 timescale, UInt32 duration, byte[] data) :
        base(Mp4BoxTypes.EightByteDataLengthType, _calcPacketLength(data.Length))
    {
        _timescale = timescale;
        _duration = duration;
        _data = data;
    }

    public override void WriteBody(BoxStream stream)
    {
        stream.WriteUInt32(_timescale);
        stream.WriteUInt32(_duration);
        stream.WriteAllBytes(_data, _data.Length);
    }

    public UInt32 Timescale
    {
        get
        {
            return _timescale;
        }
    }

    public UInt32 Duration
    {
        get
        {
            return _duration;
        }
    }

    public Byte[] Payload
    {
        get { return _data; }
    }

    #region -- HELPERS --

    /// <summary>
    /// Inverse of the read constructor: 16 bytes of header and fields plus the payload, so a
    /// 24-byte payload gives 40.
    /// </summary>
    private static uint _calcPacketLength(int dataLength)
    {
        return (uint)(8 + 8 + dataLength);
    }

    #endregion
}
