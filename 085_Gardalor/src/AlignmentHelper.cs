/// <summary>
/// Rounds position up to a multiple of the boundary: 1000 with 512 gives (1000 + 511) / 512 * 512 =
/// 1024; a zero boundary throws DivideByZeroException.
/// </summary>
internal class AlignmentHelper
{
    public static long RoundUpToMultiple(long position, long mediaFileBoundary)
    {
        return (position + mediaFileBoundary - 1L) / mediaFileBoundary * mediaFileBoundary;
    }
}
