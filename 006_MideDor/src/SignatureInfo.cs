/*
 * Immutable record of one packet header found by a search callback: its buffer, start index,
 * payload length, total bytes consumed and a flags byte.
 */
using System;
using Gardalor;

public class SignatureInfo
{
    private byte[] _Data;
    private int _Pos;
    private int _DataLength;
    private int _RawDataLength;
    private byte _UserDataSize;
    /// <summary>
    /// Arguments map in order to Data, StartIndex, PayloadLength, ConsumedCount and Flags.
    /// </summary>
    public SignatureInfo(byte[] b, int c, int e, int f, byte m)
    {
        _Data = b;
        _Pos = c;
        _DataLength = e;
        _RawDataLength = f;
        _UserDataSize = m;
    }
    public byte[] Data { get { return _Data; } }
    public int StartIndex { get { return _Pos; } }
    public int PayloadLength { get { return _DataLength; } }
    public int ConsumedCount { get { return _RawDataLength; } }
    public byte Flags { get { return _UserDataSize; } }
}
