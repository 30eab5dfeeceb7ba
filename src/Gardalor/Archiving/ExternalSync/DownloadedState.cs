namespace Gardalor.Archiving.ExternalSync
{
    /// <summary>
    /// Progress of one recording while it is downloaded from an external device; Completed and
    /// LoopErrorDetected both stop the download.
    /// </summary>
    internal enum DownloadedState
    {
        /// <summary>
        /// При докачке нашли начало ролика и утанвили в файл заголовок.
        /// Теперь ждем первый I-фрейм.
        /// </summary>
        WaitFirstSuitableIFrame,

        /// <summary>
        /// В процессе скачивания процессируются NEW фреймы
        /// </summary>
        Processed,

        /// <summary>
        /// Полностью скачан - прерываем скачивание
        /// </summary>
        Completed,

        /// <summary>
        /// Регистратор находится в полном цикле, не добрались до конца видеопотока, прервали его скачивание
        /// </summary>
        LoopErrorDetected
    }
}
