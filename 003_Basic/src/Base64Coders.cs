using System;
using System.Collections.Generic;

/// <summary>Base64 text of a byte array.</summary>
public class ByteTextEncoder
{
    private readonly byte[] _source;

    public ByteTextEncoder(byte[] source)
    {
        _source = source;
    }

    public string GetEncoded()
    {
        return Convert.ToBase64String(_source);
    }
}

/// <summary>
/// Decodes Base64 that the standard decoder refuses: characters outside the alphabet are skipped, and a
/// missing '=' padding is allowed (a last group of 2 or 3 characters gives 1 or 2 bytes; a lone character
/// gives nothing).
/// </summary>
public class AlternativeBase64Decoder
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

    private readonly char[] _source;

    public AlternativeBase64Decoder(char[] source)
    {
        _source = source;
    }

    public byte[] GetDecoded()
    {
        var result = new List<byte>(_source.Length * 3 / 4);
        int buffer = 0;
        int bits = 0;
        foreach (char c in _source)
        {
            if (c == '=')
                break;
            int value = Alphabet.IndexOf(c);
            if (value < 0)
                continue;
            buffer = (buffer << 6) | value;
            bits += 6;
            if (bits >= 8)
            {
                bits -= 8;
                result.Add((byte)(buffer >> bits));
                buffer &= (1 << bits) - 1;
            }
        }

        return result.ToArray();
    }
}
