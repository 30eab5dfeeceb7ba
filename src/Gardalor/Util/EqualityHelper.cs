namespace Gardalor.Util
{
    /// <summary>Byte comparisons of the archive's file checks; comparisons of configuration objects by their data.</summary>
    public static class EqualityHelper
    {
        public static bool AreBytesEquals(byte[] a, byte[] b)
        {
            if (a == null || b == null)
                return a == b;
            return a.Length == b.Length && AreBytesEquals(a, 0, a.Length, b, 0, b.Length);
        }

        /// <summary>True when the aCount bytes of a from aOffset equal the bCount bytes of b from bOffset.</summary>
        public static bool AreBytesEquals(byte[] a, int aOffset, int aCount, byte[] b, int bOffset, int bCount)
        {
            if (aCount != bCount || a.Length - aOffset < aCount || b.Length - bOffset < bCount)
                return false;
            for (int i = 0; i < aCount; i++)
                if (a[aOffset + i] != b[bOffset + i])
                    return false;
            return true;
        }

        /// <summary>
        /// Whether two configuration objects hold the same data: both null, or serialized to the same bytes.
        /// </summary>
        public static bool AreObjectsTheSame(object first, object second)
        {
            if (first == null || second == null)
                return first == second;
            return AreBytesEquals(BinarySerializer.Serialize(first), BinarySerializer.Serialize(second));
        }

        /// <summary>True when every byte is zero (unwritten space).</summary>
        public static bool IsBytesEmpty(byte[] bytes)
        {
            foreach (byte b in bytes)
                if (b != 0)
                    return false;
            return true;
        }
    }
}
