namespace Gardalor.NewArchive
{
    /// <summary>
    /// Кадр канала в том виде, в каком он встаёт в очередь записи архива: данные для записи в базу
    /// (<see cref="MediaChunkData"/>). The queues' counters
    /// (<c>ArchiveIoCounter</c>) take its size.
    /// </summary>
    internal class MediaChunk : System.IDisposable
    {
        private readonly MediaChunkData _data;

        public MediaChunk(MediaChunkData data)
        {
            _data = data;
        }

        /// <summary>Описание потока, которому принадлежит кадр.</summary>
        public ArchiveMediaKey Description { get; set; }

        /// <summary>Данные кадра для строки архива (время, идентификатор, зависимости, формат).</summary>
        public ArchiveChunkDataForInsert DataFromSql { get; private set; }

        /// <summary>Сжатые данные кадра.</summary>
        public Gardalor.IReferencedBytes UndecodedUserData { get; private set; }

        /// <summary>Дополнительные данные кадра.</summary>
        public byte[] AdditionalData
        {
            get { return _data.AdditionalData; }
        }

        /// <summary>
        /// Кадр потока <paramref name="description"/> для записи: его строка, дополнительные данные и сжатые данные
        /// (запись в базу берёт их копию).
        /// </summary>
        public static MediaChunk Create(ArchiveMediaKey description, ArchiveChunkDataForInsert data, byte[] additionalData,
            Gardalor.IReferencedBytes undecoded)
        {
            var bytes = new byte[undecoded.Length];
            System.Buffer.BlockCopy(undecoded.Buffer, undecoded.Offset, bytes, 0, undecoded.Length);
            var record = new MediaChunkData
            {
                FrameId = data.FrameId,
                EncodingFormat = data.EncodingFormat,
                AdditionalData = additionalData,
                UndecodedRefData = bytes
            };
            return new MediaChunk(record) { Description = description, DataFromSql = data, UndecodedUserData = undecoded };
        }

        /// <summary>
        /// Кадр, прочитанный из данных записи файла архива (в форме <see cref="MediaChunkData"/>, как она пишется);
        /// время и число зависимостей кадра берутся из заголовка записи, описание потока из файла (ArchiveFileReader).
        /// </summary>
        public static MediaChunk FromBytes(byte[] bytes)
        {
            var record = new MediaChunkData();
            record.ReadFrom(bytes, 0);
            return new MediaChunk(record)
            {
                DataFromSql = new ArchiveChunkDataForInsert(default(System.DateTime), record.FrameId, 0, record.EncodingFormat, false),
                UndecodedUserData = new ByteArrayReference(record.UndecodedRefData)
            };
        }

        /// <summary>
        /// Размер записи кадра в байтах.
        /// </summary>
        public int GetSize()
        {
            return _data.SerializedSize;
        }

        /// <summary>Пишет запись кадра (<see cref="GetSize"/> байт) в буфер с позиции <paramref name="offset"/>.</summary>
        public void WriteMetaDataTo(byte[] buffer, int offset)
        {
            _data.WriteTo(buffer, offset);
        }

        /// <summary>Длина сжатых данных кадра (байты к записи).</summary>
        public int GetDataLength()
        {
            return UndecodedUserData.Length;
        }

        /// <summary>
        /// Nothing to release: the copy of the frame's data taken at Create belongs to the write the archive queued the
        /// chunk for (the channel's writer disposes the chunk once handed over, before the drive writer takes it).
        /// </summary>
        public void Dispose()
        {
        }
    }
}
