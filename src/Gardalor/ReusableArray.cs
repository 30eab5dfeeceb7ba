namespace Gardalor
{
    /// <summary>A stretch of an array: Length items of Data from Offset on.</summary>
    public class ReusableArray<T>
    {
        public readonly T[] Data;

        public readonly int Offset;

        public readonly int Length;

        public ReusableArray(T[] data)
            : this(data, 0, data.Length)
        {
        }

        public ReusableArray(T[] data, int offset, int length)
        {
            Data = data;
            Offset = offset;
            Length = length;
        }
    }
}
