namespace Basic.Data
{
    /// <summary>
    /// Фрагмент буфера с символьными данными
    /// </summary>
    public class CharDataChunk : DataChunk<char>
    {
        /// <summary>
        /// Holds a slice of the given array without copying it.
        /// </summary>
        public CharDataChunk(char[] chunkBuffer, int beginOffset, int length)
            : base(chunkBuffer, beginOffset, length)
        {
        }
    }
}
