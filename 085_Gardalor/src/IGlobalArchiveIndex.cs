using System;
using System.Collections.Generic;
using Gardalor.NewArchive;
using Archive;

/// <summary>Глобальный индекс архива</summary>
internal interface IArchiveWriter
{
	/// <summary>
	/// Помечает файл как сохраненный в памяти и готовый к сохранению
	/// </summary>
	/// <param name="file">Сохраненный в памяти файл</param>
	void WriteItem(ArchiveFile file);

	/// <summary>
	/// Помечает файл как сохраненный в БД и закрытый
	/// </summary>
	/// <param name="file">Сохраненный в БД файл</param>
	void RemoveItem(ArchiveFile file);

	/// <summary>
	/// Ожидает завершения записи индексного файла
	/// </summary>
	/// <param name="waitMs">Время ожидания начала записи файла (в мс).</param>
	/// <returns>
	/// Завершилась ли запись индексного файла
	/// </returns>
	bool TerminateAndWait(int waitMs);

	/// <summary>
	/// Пытается сохранить индексный файл. На всякий случай вызывать перед выключением системы.
	/// </summary>
	/// <param name="index">Индексный файл для сохранения</param>
	/// <param name="fileLinkses">Информация о файлах для сохранения</param>
	/// <returns>
	/// Завершилось ли успехом сохранение индексного файла
	/// </returns>
	bool TrySaveArchiveIndex(ArchiveIndex index, FileLink[] fileLinkses);

	/// <summary>
	/// Returns false when nothing is found for the key. data is valid only when the method returns
	/// true.
	/// </summary>
	bool TryGetArchive(ArchiveKey journal, out ArchiveItemHandle data);

	void Flush();

	/// <summary>
	/// Writes files with their times, their links and the index together in a single call.
	/// </summary>
	void WriteBatch(List<Gardalor.NewArchive.ValueWithTime<ArchiveFile>> p0, List<FileLink> p1, ArchiveIndex p2);
}

/// <summary>
/// Глобальный индекс архива v2
/// </summary>
internal interface IArchiveReader
{
	/// <summary>
	/// Получить UTC время фиксации данных в блоке
	/// </summary>
	/// <param name="prevBlockId">Описание блока</param>
	/// <returns>Время фиксации данных</returns>
	DateTime GetStartTime(ArchiveKey prevBlockId);

	/// <summary>
	/// Открыть блок на чтение
	/// </summary>
	/// <param name="prevBlockId">Описание блока</param>
	/// <returns>Поток для чтения блока</returns>
	IArchiveStream OpenRead(ArchiveKey prevBlockId);

	/// <summary>
	/// Открыть блок на чтение
	/// </summary>
	/// <param name="currBlockPos">Позиция блока для чтения</param>
	/// <returns>Поток для чтения блока</returns>
	IArchiveStream OpenRead(ArchiveItemHandle currBlockPos);

	/// <summary>
	/// Открыть блок файла списка блоков на запись
	/// </summary>
	/// <param name="prevBlockId">идентификатор блока</param>
	/// <param name="dataPos">позиция для добавления данных</param>
	/// <param name="justExist">true - вернуть только признак наличия блока, null - если блок открытия был запрошен впервые</param>
	/// <returns>Поток для записи блока. null - если переход по этому указателю невозможно.</returns>
	IFileStream OpenWrite(ArchiveKey prevBlockId, long dataPos, bool justExist);

	/// <summary>
	/// Открыть блок файла списка блоков на запись
	/// </summary>
	/// <param name="prevBlockPos">Позиция блока</param>
	/// <param name="dataPos">позиция для добавления данных</param>
	/// <returns>Поток для записи блока. null - если переход по этому указателю невозможно.</returns>
	IFileStream OpenWrite(ArchiveItemHandle prevBlockPos, long dataPos);

	/// <summary>
	/// Открыть блок файла списка блоков на запись
	/// </summary>
	/// <param name="currBlockPos">Позиция блока</param>
	/// <param name="dataPos">позиция для добавления данных</param>
	/// <returns>Поток для записи блока. null - если переход по этому указателю невозможно.</returns>
	IFileStream OpenWrite(ArchiveChunkRef currBlockPos, long dataPos);

	/// <summary>
	/// containsData is meaningful only when the method returns true.
	/// </summary>
	bool TryGetFlag(ArchiveKey prevBlockId, out bool containsData);

	bool IsAvailable(ArchiveItemHandle prevBlockPos);

	bool IsChunkAvailable(ArchiveChunkRef currPos);

	/// <summary>
	/// firstBlockPos is meaningful only when the method returns true.
	/// </summary>
	bool TryGetPosition(out long firstBlockPos);

	/// <summary>
	/// Checks whether the given drive holds archive data for the source.
	/// </summary>
	bool HasSource(ArchiveDriveRef drive, Guid sourceId);

	IEnumerable<Guid> GetChannelIds();

	IEnumerable<Gardalor.NewArchive.ArchiveTypes> GetArchiveTypes(Guid channelId);

	IEnumerable<ArchiveEntry> GetArchiveEntries(Guid channelId, Gardalor.NewArchive.ArchiveTypes type);

	/// <summary>
	/// The results are limited by the channel, the archive type and the entry q.
	/// </summary>
	IEnumerable<Guid> GetRelatedIds(Guid channelId, Gardalor.NewArchive.ArchiveTypes type, ArchiveEntry q);

	/// <summary>
	/// Like GetRelatedIds, but also filtered by mediaTypeId.
	/// </summary>
	IEnumerable<Guid> GetMatchingIds(Guid channelId, Gardalor.NewArchive.ArchiveTypes type, ArchiveEntry q, Guid mediaTypeId);

	IEnumerable<Guid> GetAllIds();

	IEnumerable<Guid> GetIdsByMediaType(Guid mediaTypeId);
}

/// <summary>
/// Поток чтения данных архива
/// </summary>
internal interface IArchiveStream : IDisposable
{
	/// <summary>
	/// Получить/Установить позицию в потоке данных
	/// </summary>
	long Position { get; set; }

	/// <summary>
	/// Размер потока
	/// </summary>
	long Length { get; }

	/// <summary>
	/// Считывает и возвращает байт из потока
	/// </summary>
	/// <param name="count">Количество байт</param>
	/// <returns>Прочитанные данные</returns>
	Byte[] ReadBytes(int count);
}

/// <summary>
/// A queue of archive files. GetItemsFrom takes a starting value and a list of readers.
/// </summary>
internal interface IArchiveFileQueue
{
	void AddItem(ArchiveFile p0);
	List<ArchiveFile> GetItemsFrom(long p0, List<IArchiveReader> p1);
}

/// <summary>
/// A search over archive files. Dispose it to end the session.
/// </summary>
internal interface IArchiveSearchSession : IDisposable
{
	ArchiveFile Current { get; }
	IFrameWriter Search(DateTime p0, Gardalor.NewArchive.SearchTypes p1, bool p2);
	FileLink GetFileLinks();
}
