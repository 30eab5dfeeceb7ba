namespace MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.Video
{
    /// <summary>
    /// Значения поля codec_id в заголовке пакетов RTP.
    /// </summary>
    public enum B2type : byte
    {
        /// <summary>
        /// Не задано.
        /// </summary>
        None = 0,

        /// <summary>
        /// MPEG-4.2
        /// </summary>
        MPEG4_Part2 = 1,

        /// <summary>
        /// Аудиопоток PCM (8 бит). Передается без временных меток.
        /// </summary>
        AudioPCM_nostamps = 2,

        /// <summary>
        /// Аудиопоток PCM (8 бит). Передается с временными метками, отсчет которых начинается с 0.
        /// </summary>
        AudioPCM_withstamps = 3,

        /// <summary>
        /// M-JPEG (используется форматом Flash).
        /// </summary>
        MJPEG = 4,

        /// <summary>
        /// H.264
        /// </summary>
        H264 = 5,

        /// <summary>
        /// G.711 A-law
        /// </summary>
        G711A = 6,

        /// <summary>
        /// G.711 µ-law 
        /// </summary>
        G711U = 7,
    }
}
