using Gardalor.NewArchive;

/// <summary>
/// Предназначен для работы с информацией о статусе записи.
/// </summary>
internal struct WritingResult
{
    /// <summary>
    /// Статус записи.
    /// </summary>
    public readonly WritingStatuses WritingStatuses;

    /// <summary>
    /// Подробности результата записи.
    /// </summary>
    public readonly ArchiveHeader Details;

    /// <summary>
    /// Создает экземпляр <see cref="WritingResult" />.
    /// </summary>
    /// <param name="writingStatuses">Статус записи.</param>
    public WritingResult(WritingStatuses writingStatuses) : this(writingStatuses, new ArchiveHeader())
    {
    }

    /// <summary>
    /// Создает экземпляр <see cref="WritingResult" />.
    /// </summary>
    /// <param name="writingStatuses">Статус записи.</param>
    /// <param name="details">Подробности результата записи.</param>
    public WritingResult(WritingStatuses writingStatuses, ArchiveHeader details)
    {
        // The fields are readonly, so a result cannot change after it is built.
        WritingStatuses = writingStatuses;
        Details = details;
    }
}
