/*
 * Concatenation helpers: the params form sums all lengths, allocates the result once and
 * block-copies each array in argument order, and the two-array extension does the same for a then
 * b; the other names only forward to Concat.
 */
using System;

public static class ByteArrayExtensions
{
    public static byte[] Concat(params byte[][] arrays)
	{
        // A null element throws here, before anything is allocated.
        int rv = 0;

        foreach(var array in arrays)
        {
            rv += array.Length;
        }

        byte[] ret = new byte[rv];
        var offset = 0;
        foreach (var array in arrays)
        {
            System.Buffer.BlockCopy(array, 0, ret, offset, array.Length);
            offset += array.Length;
        }

        return ret;
	}
    public static byte[] Concat(this byte[] a, byte[] b)
	{
		byte[] ret = new byte[a.Length + b.Length];

		System.Buffer.BlockCopy(a, 0, ret, 0, a.Length);
		System.Buffer.BlockCopy(b, 0, ret, a.Length, b.Length);

		return ret;
	}

    // The names the stream drivers call Concat by (as ByteArrayJoiner).
    public static byte[] Concat2(params byte[][] arrays) { return Concat(arrays); }
    public static byte[] Join(params byte[][] arrays) { return Concat(arrays); }
    public static byte[] Combine(params byte[][] arrays) { return Concat(arrays); }
}
