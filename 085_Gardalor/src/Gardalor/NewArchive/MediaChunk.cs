namespace Gardalor.NewArchive
{
    /// <summary>
    /// Кадр канала в том виде, в каком он встаёт в очередь записи архива: данные для записи в базу
    /// (<see cref="MediaChunkData"/>). Written from its callers (issue 25): the queues' counters
    /// (<c>ArchiveIoCounter</c>) take its size.
    /// </summary>
    internal class MediaChunk
    {
        private readonly MediaChunkData _data;

        public MediaChunk(MediaChunkData data)
        {
            _data = data;
        }

        /// <summary>
        /// Размер записи кадра в байтах.
        /// </summary>
        public int GetSize()
        {
            return _data.SerializedSize;
        }
    }
}
