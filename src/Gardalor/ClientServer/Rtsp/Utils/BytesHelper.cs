namespace Gardalor.ClientServer.Rtsp.Utils
{
    /// <summary>
    /// Compares two runs of referenced bytes (the RTSP frame receiver's SPS/PPS check): equal when both are null, or
    /// both hold the same bytes in the same order.
    /// </summary>
    internal static class BytesHelper
    {
        public static bool AreEqual(IReferencedBytes first, IReferencedBytes second)
        {
            if (first == null || second == null)
                return first == null && second == null;

            if (first.Length != second.Length)
                return false;

            for (var i = 0; i < first.Length; i++)
            {
                if (first.Buffer[first.Offset + i] != second.Buffer[second.Offset + i])
                    return false;
            }

            return true;
        }
    }
}
