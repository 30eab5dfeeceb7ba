/*
 * Wraps a read callback and removes every occurrence of a fixed byte pattern from the data it
 * returns, compacting the buffer in place. Pattern entries of 0xffff match any byte, but a
 * candidate fails if two wildcard positions hold zero. Trailing bytes too short to be checked, at
 * most pattern length minus one, are held back and prepended on the next Read. This way a match
 * spanning two reads is still removed.
 */
using System;
using Gardalor;

public class SignatureScanner
{
    private int _PartialSignatureLength;
    private byte[] _PartialSignatureData;
    private int[] _Signature;
    public readonly Func<byte[], int, int, int, int> ReadCallback;
    public SignatureScanner(int[] signature, Func<byte[], int, int, int, int> getBytes)
    {
        _Signature = signature;
        ReadCallback = getBytes;
        _PartialSignatureData = new byte[signature.Length - 1];
    }
    /// <summary>
    /// On a match, the rest is shifted left over it and the same position is checked again;
    /// otherwise j advances. E.g. pattern of 8, 20 bytes, match at 5: len becomes 12, scanning
    /// stops at m = 5, 7 bytes are held back and 5 are returned.
    /// </summary>
    private int FindFullSignatures(byte[] buff, int pos, int len)
    {
        int m = 0;
        int j = pos;
        while (m + _Signature.Length <= len)
        {
            bool matched = true; int wildcardZeros = 0;
            for (int i = 0; i < _Signature.Length; i++)
            {
                if (_Signature[i] == 0xffff)
                {
                    if (buff[j + i] == 0)
                    {
                        if (++wildcardZeros == 2)
                        {
                            matched = false; break;
                        }
                    }
                }
                else if (buff[j + i] != _Signature[i])
                { matched = false; break; }
            }
            if (matched)
            {
                len -= _Signature.Length;
                Array.Copy(buff, j + _Signature.Length, buff, j, len - (j - pos));
            }
            else
            {
                ++j; ++m;
            }
        }
        _PartialSignatureLength = len - m;
        if (_PartialSignatureLength != 0)
        { Array.Copy(buff, j, _PartialSignatureData, 0, _PartialSignatureLength); }
        return len - _PartialSignatureLength;
    }
    public int Read(byte[] buff, int pos, int len)
    {
        if (_Signature.Length > len) { throw new Exception("Размер для закачки меньше размера сигнатуры!"); }
        if (_PartialSignatureLength == 0)
        {
            int i = ReadCallback(buff, pos, len, _Signature.Length);
            if (i == 0) { return -1; }
            return FindFullSignatures(buff, pos, i);
        }
        else
        {
            Array.Copy(_PartialSignatureData, 0, buff, pos, _PartialSignatureLength);
            int i = len - _PartialSignatureLength;
            int j = ReadCallback(buff, pos + _PartialSignatureLength, i, 1);
            // When the source ends while bytes are held back, those bytes are returned as final
            // data instead of being lost.
            if (j == 0) { int t = _PartialSignatureLength; _PartialSignatureLength = 0; return t; }
            return FindFullSignatures(buff, pos, (_PartialSignatureLength + j));
        }
    }
}
