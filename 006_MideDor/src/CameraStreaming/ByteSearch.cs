namespace StreamHelpers
{
    /// <summary>
    /// Searches byte buffers for marker sequences (JPEG start markers, RTSP interleave signs, reply terminators).
    /// </summary>
    public static class ByteSearch
    {
        /// <summary>
        /// Index in data of the first occurrence of pattern that lies wholly within the count bytes starting at
        /// offset, or -1 when there is none (or the range or pattern is empty).
        /// </summary>
        public static int IndexOf(byte[] data, byte[] pattern, int offset, int count)
        {
            if (data == null || pattern == null || pattern.Length == 0 || offset < 0 || count < pattern.Length)
                return -1;
            int end = offset + count;
            if (end > data.Length)
                end = data.Length;
            int last = end - pattern.Length;
            for (int i = offset; i <= last; i++)
            {
                if (data[i] != pattern[0])
                    continue;
                int j = 1;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
