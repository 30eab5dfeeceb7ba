/*
 * Declares the contracts of archive drive management, as signatures only, so all behavior comes
 * from the implementing classes. A public manager starts archives, purges old data, and reports
 * drive parts, configuration and times. Stores hold drive and item record info and the archive
 * settings. A drive exposes its catalog and creates file readers. Reader factories search by time
 * or step between files, a reclaimer frees space, and a registry tracks the items on each drive.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.NewArchive;

/// <summary>
/// Интерфейс для доступа к логическим разделам по их идентификаторам
/// </summary>
public interface IArchiveManager
{
    Boolean IsEnabled();
    /// <summary>
    /// Try pattern: the Boolean result reports whether usedBytes was filled for the given drive id.
    /// </summary>
    Boolean TryGetDriveUsage(Guid driveId, out Int64 usedBytes);
    void SetMaxAgeInDays(Double days);

    void Initialize();
    Guid StartArchive(DateTime startTime, Boolean force, ArchiveTypes archiveType);
    void PurgeBefore(DateTime time);
    Boolean TryGetOldestTime(Guid driveId, out DateTime time);
    List<ArchiveLogicDrivePart> GetDriveParts();
    List<ArchiveLogicDrivePart> GetDrivePartsByType(ArchiveTypes archiveType);
    ArchiveLogicDriveConfig GetDriveConfig(Guid driveId);
    /// <summary>
    /// The result is nullable, so callers must handle null as well as a time.
    /// </summary>
    DateTime? GetLastArchiveTime(Guid driveId);

}
internal interface IArchiveDriveStore
{
	void SetDriveInfo(ArchiveDriveRef drive, RecordInfo info);
	Boolean TryGetItemInfo(ArchiveItem item, out RecordInfo info);
    Boolean TryGetDriveInfo(ArchiveDriveRef drive, out RecordInfo info);
    System.Collections.Generic.List<ArchiveRecord> GetItemRecords(ArchiveItem item);
	ArchiveSettings GetArchiveSettings();
	void ApplySettings(ArchiveSettings settings);
}

internal interface IStringSink
{
	void WriteLine(String text);
	void WriteError(String text);
}

internal interface IArchiveSession2
{
	void ApplyState(ArchiveState state);
	Boolean HasFileAt(Guid driveId, Int32 index);
	IMediaReader<ArchiveItem> OpenReader(ArchiveItem item, Boolean readOnly);
    void Load();
    void Reindex();
    System.Collections.Generic.IEnumerable<DriveEntry> GetDriveEntries();
    void Commit();
    DriveStatus GetStatus();
}

/// <summary>
/// Интерфейс, содержащий сервисные функции архива
/// </summary>
internal interface IArchiveDrive
{
    Guid DriveId { get; }
    IArchiveCatalog Catalog { get; }
    IArchiveSearchSession CreateFileReader(ArchiveFile file);
	void ApplyState(ArchiveState state);
	Boolean HasFileAt(Guid driveId, Int32 index);
	void LoadAchive();
	void Reindex();
    void UpdateDescriptionsFiles();
    DriveStatus GetStatus();
}

internal interface IDriveRecordLookup
{
    ArchiveRecord LookupRecords(ArchiveDriveRef drive);
}

/// <summary>
/// Интерфейс для доступа к информации об архиве базе данных
/// </summary>
public interface IOptionsProvider
{
    /// <summary>
    /// Существование архива базы данных
    /// </summary>
    Boolean ArchiveExists();
    /// <summary>
    /// Each level check takes an optional level that defaults to 0, so callers may leave it out.
    /// </summary>
    Boolean IsWarningEnabled(Int32 level = 0);
	Boolean IsErrorEnabled(Int32 level = 0);
	Boolean IsInfoEnabled(Int32 level = 0);
	Boolean IsDebugEnabled(Int32 level = 0);
	Boolean IsTraceEnabled(Int32 level = 0);
	String GetServerName();
	System.Collections.Generic.List<String> GetPaths();
	Int32 GetRetryCount();
	Int32 GetPort();
	DateTime GetStartTime();
	Int64 GetMaxSize();
	String GetDatabaseName();
    Int64 GetMinFreeSpace();
    Boolean IsCompressionEnabled();
    Boolean IsEncryptionEnabled();
}

internal interface IReaderFactory
{
	/// <summary>
	/// The overloads open a reader by time with a search type, for a given file, or for the file
	/// after or before a given one.
	/// </summary>
	IArchiveSearchSession TryCreateReader(DateTime dateTime, SearchTypes searchType);
	IArchiveSearchSession TryCreateReader(ArchiveFile file);
	IArchiveSearchSession TryCreateNextReader(ArchiveFile file);
	IArchiveSearchSession TryCreatePrevReader(ArchiveFile file);
}

internal interface IDiskSpaceReclaimer
{
	Boolean CanFreeSpace();
	/// <summary>
	/// Try pattern: the Boolean result tells whether the call succeeded, and deletedBytes carries
	/// the byte count.
	/// </summary>
	Boolean TryFreeSpace(Guid driveId, out Int64 deletedBytes);
	void DeleteFilesByMaxDeepness(Double maxDeepnessInDays);
	Boolean TryGetMinArchiveTime(Guid driveId, out DateTime result);
}

internal interface IDriveItemRegistry
{
	void AddItem(Guid driveId, ArchiveItem item);
	void RemoveItem(Guid driveId, ArchiveItem item);
	/// <summary>
	/// A ReadOnlyCollection cannot be changed through the returned object, so additions and
	/// removals go through AddItem and RemoveItem.
	/// </summary>
	System.Collections.ObjectModel.ReadOnlyCollection<ArchiveItem> GetItems(Guid driveId);
}

internal interface IArchiveItemProvider
{
    Int32 GetItemCount();
    ArchiveItemInfo GetItemInfo(ArchiveItem item);
    Boolean HasItem(ArchiveItem item);
}
