using System;
using System.Collections.Generic;
using Gardalor.NewArchive;

/// <summary>
/// Предоставляет доступ к архиву канала через источник архива.
/// </summary>
internal class ArchiveStorageAdapter : IChannelArchive
{
    /// <summary>
    /// Источник архива.
    /// </summary>
    private readonly IArchiveSource _storageContainer;

    /// <summary>
    /// Объект синхронизации.
    /// </summary>
    protected readonly object syncRoot = new object();

    /// <summary>
    /// Создает экземпляр <see cref="ArchiveStorageAdapter" />.
    /// </summary>
    /// <param name="storageContainer">Источник архива.</param>
    /// <exception cref="ArgumentNullException">Исключение бросается, если параметр <paramref name="storageContainer" /> принимает значение null.</exception>
    public ArchiveStorageAdapter(IArchiveSource storageContainer)
    {
        // The source is required because every member forwards to it.
        if (storageContainer == null)
            throw new ArgumentNullException("storageContainer");

        _storageContainer = storageContainer;
    }

    #region IChannelArchive implementation
    /// <summary>
    /// Передает чанк архива <paramref name="record" /> в источник архива.
    /// </summary>
    /// <param name="record">Чанк архива.</param>
    public void Attach(MediaChunk record)
    {
        _storageContainer.ApplyChange(record);
    }

    /// <summary>
    /// Проверяет состояние накопителя для записи с идентификатором <paramref name="writeEventGuid"/>.
    /// </summary>
    /// <param name="writeEventGuid">Идентификатор записи.</param>
    /// <param name="waitingIntervalInMS">Интервал времени в миллисекундах.</param>
    /// <returns>Результат проверки источника архива.</returns>
    public bool HasSlot(Guid writeEventGuid, int waitingIntervalInMS = 20000)
    {
        // The default wait is 20000 ms unless the caller passes another interval.
        return _storageContainer.CheckDriveState(writeEventGuid, waitingIntervalInMS);
    }

    /// <summary>
    /// Получает читатель архива.
    /// </summary>
    /// <param name="descr">Описание потока архивных чанков.</param>
    /// <param name="isPrefetchEnabled">Флаг, указывающий на то, что предзагрузка чанков включена.</param>
    /// <returns>Читатель архива.</returns>
    public IMediaReader<StreamDescription> OpenReader(StreamDescription descr, bool isPrefetchEnabled)
    {
        // Each call returns a new reader over the same source.
        return new CompositeMediaReader(descr, _storageContainer, isPrefetchEnabled);
    }

    /// <summary>
    /// Загружает архив.
    /// </summary>
    public void Start()
    {
        // Start and Stop only forward to the source; the adapter keeps no state of its own.
        _storageContainer.LoadAchive();
    }

    /// <summary>
    /// Освобождает ресурсы источника архива.
    /// </summary>
    public void Stop()
    {
        _storageContainer.ReleaseResources();
    }

    /// <summary>
    /// Получает описания всех записей накопителя.
    /// </summary>
    public IEnumerable<ArchiveDescriptionInfo> GetAllEntries()
    {
        // Entries come from the source's drive, not from the source itself.
        return _storageContainer.Drive.GetAllEntries();
    }

    /// <summary>
    /// Обновляет описания файлов описаний.
    /// </summary>
    public void UpdateDescriptionsFiles()
    {
        _storageContainer.UpdateDescriptionsFiles();
    }

    /// <summary>
    /// Получает текущую информацию о состоянии архива.
    /// </summary>
    public ArchiveIoStats GetState()
    {
        return _storageContainer.GetStatus();
    }
    #endregion
}
