/*
 * Copies the native bytes of an IUnsafeBytes into a new managed array of the same length.
 */
using Gardalor;

static class UnsafeBytesExtensions
{
    public static byte[] ToByteArray(this IUnsafeBytes unsafeBytes)
    {
        var result = new byte[unsafeBytes.Length];
        // A zero length skips the copy and returns an empty array.
        if (unsafeBytes.Length > 0)
            System.Runtime.InteropServices.Marshal.Copy(unsafeBytes.Ptr, result, 0, unsafeBytes.Length);
        return
            result;
    }
}
