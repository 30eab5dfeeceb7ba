/*
 * Holds small value records that report a serialized size and compare field by field, a
 * file-status record that is copied to and from unmanaged memory, and a queue that picks archived
 * files for deletion. DeletionQueue.GetDeleteList calls ProcessNextDeleteFile again and again;
 * each call takes one file out of a storage unit and moves it into the shared list, and
 * SizeTracker adds the file's size to its repository's total. The loop stops once those totals
 * reach the requested size or no file is left to pick. AddFile reverses this for one file. Three
 * locks are used: the map lock passed in by the owner, one lock per storage unit, and one lock for
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor.NewArchive;

internal struct GuidListRecord {
	public readonly Guid[] Guids;
	public readonly ArchiveSegment Header;

	public GuidListRecord(Guid[] guids, ArchiveSegment header) {
		this.Guids = guids;
		this.Header = header;
	}

	public int SerializedSize {
		// Guid.Length counts 16 bytes per Guid, plus 4 more bytes; three Guids add 4 + 48 = 52
		// bytes on top of the timestamp and the header.
		get { return RecordLayout.GetTimestampSize() + this.Header.SerializedSize + 4 + (16 * Guids.Length); }
	}

	/// <summary>
	/// The header is compared first, then the Guids one by one in order, so two lists with the same
	/// Guids in a different order are not the same.
	/// </summary>
	public bool IsSameAs(object obj) {
		if (!(obj is GuidListRecord)) {
			return false;
		}

		GuidListRecord other = (GuidListRecord)obj;

		if (!this.Header.IsSameAs(other.Header)) {
			return false;
		}
		if (Guids.Length != other.Guids.Length) {
			return false;
		}
		for (int i = 0; i < Guids.Length; i++) {
			if (!this.Guids[i].Equals(other.Guids[i])) {
				return false;
			}
		}

		return true;
	}
}

internal struct GuidPairRecord {
	public readonly Guid FirstId;
	public readonly Guid SecondId;

	public GuidPairRecord(Guid firstId, Guid secondId) {
		this.FirstId = firstId;
		this.SecondId = secondId;
	}

	public int SerializedSize {
		// 32 bytes is two 16-byte Guids.
		get { return RecordLayout.GetTimestampSize() + 32; }
	}

	public bool IsSameAs(object obj) {
		if (!(obj is GuidPairRecord)) {
			return false;
		}

		GuidPairRecord other = (GuidPairRecord)obj;

		if (!this.FirstId.Equals(other.FirstId)) {
			return false;
		}
		if (!this.SecondId.Equals(other.SecondId)) {
			return false;
		}

		return true;
	}
}

public struct Point2D {
	public readonly double X;
	public readonly double Y;

	public Point2D(double x, double y) {
		this.X = x;
		this.Y = y;
	}

	/// <summary>
	/// 16 bytes is two 8-byte doubles.
	/// </summary>
	public int SerializedSize { get { return RecordLayout.GetTimestampSize() + 16; } }

	public bool IsSameAs(object obj) {
		if (!(obj is Point2D)) {
			return false;
		}

		Point2D other = (Point2D)obj;

		// Double.Equals treats NaN as equal to NaN, which == does not.
		if (!this.X.Equals(other.X)) {
			return false;
		}

		return this.Y.Equals(other.Y);
	}

	public static bool IsNonPositive(double value) {
		return value <= 0;
	}

	public static Point2D Zero = new Point2D(0, 0);
	public static Point2D Epsilon = new Point2D(0.001, 0.001);
}

/// <summary>
/// Структура, которой передаётся информация о статусе файла
/// </summary>
internal struct ArchivedFileRecord : IEquatable<ArchivedFileRecord>, IArchiveRecord {
	private readonly ArchiveId _info;
	private readonly FileStatuses _status;
	private readonly ArchiveFileDetails _details;

	/// <summary>
	/// https://stackoverflow.com/questions/3278827/how-to-convert-a-structure-to-a-byte-array-in-c
	/// </summary>
	private static readonly Type infoType = typeof (ArchivedFileRecord);
	/// <summary>
	/// Computed once from the struct layout and used as the allocation size in AllocNative.
	/// </summary>
	private static readonly int infoLength = Marshal.SizeOf(infoType);
	private static readonly object SizeLock = new object();

	public ArchiveId GetDriveId() { return this._info; }

	public FileStatuses Status { get { return this._status; } }

	public ArchiveFileDetails GetDetails() { return this._details; }

	/// <summary>
	/// Сформировать структуру информации о статусе файла
	/// </summary>
	/// <param name="info">идентификатор файла</param>
	/// <param name="status">статус файла</param>
	/// <param name="details">сведения о файле</param>
	private ArchivedFileRecord(ArchiveId info, FileStatuses status, ArchiveFileDetails details) {
		this._status = status;
		this._info = info;
		this._details = details;
	}

	/// <summary>
	/// Returns an unmanaged block that the caller owns and must release with FreeNative; ReadNative
	/// copies the contents back into a managed value, and WriteNative overwrites them in place.
	/// </summary>
	public static nint AllocNative(ArchiveId info, FileStatuses status, ArchiveFileDetails details) {
		lock (SizeLock) {
			ArchivedFileRecord fs = new ArchivedFileRecord(info, status, details);
			nint mPtr = Marshal.AllocHGlobal(infoLength);
			// fDeleteOld is false because newly allocated memory holds no earlier structure to
			// free.
			Marshal.StructureToPtr(fs, mPtr, false);
			return mPtr;
		}
	}

	public static ArchivedFileRecord ReadNative(nint memoryPtr) {
		lock (SizeLock) {
			return (ArchivedFileRecord) Marshal.PtrToStructure(memoryPtr, infoType);
		}
	}

	public static void FreeNative(nint memoryPtr) {
		lock (SizeLock) {
			Marshal.FreeHGlobal(memoryPtr);
		}
	}

	public static void WriteNative(nint memoryPtr, ArchiveId info, FileStatuses status, ArchiveFileDetails details) {
		lock (SizeLock) {
			// fDeleteOld is true so that anything held by the previous contents is freed before
			// they are overwritten.
			Marshal.StructureToPtr(new ArchivedFileRecord(info, status, details), memoryPtr, true);
		}
	}

	public int SerializedSize {
		get { return RecordLayout.GetTimestampSize() + ArchiveId.SerializedSize + 4 + this._details.SerializedSize; }
	}

	/// <summary>
	/// Compares id, status and details, while Equals and GetHashCode use the id alone, so records
	/// that differ only in status are equal as keys.
	/// </summary>
	public bool IsSameAs(object obj) {
		if (!(obj is ArchivedFileRecord)) {
			return false;
		}

		ArchivedFileRecord other = (ArchivedFileRecord)obj;

		return this.GetDriveId().IsSameAs(other.GetDriveId()) && this.Status == other.Status && this.GetDetails().IsSameAs(other.GetDetails());
	}

	public bool Equals(ArchivedFileRecord other) {
		return this.GetDriveId().Equals(other.GetDriveId());
	}

	public override bool Equals(object obj) {
		if (!(obj is ArchivedFileRecord)) {
			return false;
		}
		return this.Equals((ArchivedFileRecord)obj);
	}

	public override int GetHashCode() {
		return this.GetDriveId().GetHashCode();
	}
}

internal class DeletionQueue : IFileIndex {

	/// <summary>
	/// Owned by the caller and shared with whoever changes the map; it is held only while the map's
	/// values are copied.
	/// </summary>
	private readonly object _descriptionsMapLocker;

	private readonly Dictionary<ArchiveDrive, IStorageUnit> _cacheForDescriptionsMap;

	/// <summary>
	/// Running byte total for each repository, counting the files queued for it.
	/// </summary>
	readonly SizeTracker _fileSizeCalcer = new SizeTracker();

	/// <summary>
	/// Files already removed from their storage units, each with the size and repository it was
	/// charged to.
	/// </summary>
	private readonly List<QueueEntry> _commonFileList = new List<QueueEntry>();

	private readonly object _commonFileListLocker = new object();


	public DeletionQueue(Dictionary<ArchiveDrive, IStorageUnit> cacheForDescriptionsMap, object descriptionsMapLocker) {
		if (cacheForDescriptionsMap == null) {
			throw new ArgumentNullException("cacheForDescriptionsMap");
		}
		this._cacheForDescriptionsMap = cacheForDescriptionsMap;
		this._descriptionsMapLocker = descriptionsMapLocker;
	}

	/// <summary>
	/// Получение списка на удаление
	/// </summary>
	/// <param name="minimumSize">минимальный размер удаляемого списка</param>
	/// <param name="activeDeleters">список активных удалителей</param>
	/// <returns>список для удаления</returns>
	public List<ArchiveFile> GetDeleteList(long minimumSize, List<IArchiveRepository> activeDeleters) {
		try {
			while (this.CalcAllSize(activeDeleters) < minimumSize) {
				if (!this.ProcessNextDeleteFile(activeDeleters, true)) {
					break;
				}
			}
			while (CalcAllSize(activeDeleters) < minimumSize) {
				if (!this.ProcessNextDeleteFile(activeDeleters, false)) {
					break;
				}
			}

			List<ArchiveFile> retlist = new List<ArchiveFile>();

			lock (this._commonFileListLocker) {
				foreach (QueueEntry entry in this._commonFileList) {
					if (IsDriveExist(entry.File, activeDeleters)) {
						retlist.Add(entry.File);
					}
				}
			}
			return retlist;
		} catch (Exception e) {
			AppServices.Logger.LogInfoException(e, "Ошибка в получении файлов на удалении.");
			return new List<ArchiveFile>();
		}
	}


	/// <summary>
	/// Repositories for which SizeTracker has no value add nothing.
	/// </summary>
	private long CalcAllSize(List<IArchiveRepository> activeDeleters) {
		long size = 0;
		foreach (IArchiveRepository activeDeleter in activeDeleters) {
			long tmpSize;
			if (this._fileSizeCalcer.TryGetFileSizeInBytes(activeDeleter, out tmpSize)) {
				size += tmpSize;
			}
		}
		return size;
	}

	private static bool IsDriveExist(ArchiveFile file, List<IArchiveRepository> activeDeleters) {
		return activeDeleters.Any(activeDeleter => file.Record.GetDriveId().DriveId == activeDeleter.Drive.DriveId);
	}

	/// <summary>
	/// Takes a queued file back: the first matching entry is removed and its stored size is
	/// subtracted from its repository's total; a file that is not queued leaves nothing changed.
	/// </summary>
	public void AddFile(ArchiveFile file) {
		lock (this._commonFileListLocker) {
			QueueEntry entry = this._commonFileList.Find(item => item.File.Equals(file));
			if (entry != null) {
				this._commonFileList.Remove(entry);
				this._fileSizeCalcer.AddFileSize(entry.Group, -entry.Size);
			}
		}
	}

	private void SetInCommonListFile(ArchiveFile file, IArchiveRepository group) {
		lock (this._commonFileListLocker) {
			// The size is stored in the entry so that AddFile later subtracts exactly what was
			// added here.
			long size = file.Record.GetDetails().Size;
			this._fileSizeCalcer.AddFileSize(group, size);
			this._commonFileList.Add(new QueueEntry { File = file, Size = size, Group = group });
		}
	}

	/// <summary>
	/// Works in two phases. First it sorts a snapshot of the units by StoragePeriod.X in ascending
	/// order and, for each unit, looks only at its first file that is Reading and on an active
	/// drive. A unit is skipped if that file's expiry state does not match the pass; otherwise the
	/// oldest last request seen so far picks the unit. Returns true only when a file was moved.
	/// </summary>
	private bool ProcessNextDeleteFile(List<IArchiveRepository> activeDeleters, bool UseOnlyActive) {
		DateTime minDate = DateTime.MaxValue;
		IStorageUnit DescriptionToGetNextFile = null;
		List<IStorageUnit> AllDescriptions = new List<IStorageUnit>();
		lock (this._descriptionsMapLocker) {
			AllDescriptions.AddRange(this._cacheForDescriptionsMap.Values);
		}
		AllDescriptions.Sort((IStorageUnit first, IStorageUnit second) => {
			return first.StoragePeriod.X.CompareTo(second.StoragePeriod.X);
		});
		foreach (IStorageUnit desc in AllDescriptions) {
			lock (desc.FileToDeleteForCache_Locker) {
				foreach (ArchiveFile i in desc.FileToDeleteForCache) {
					FileStatuses status = ArchivedFileRecord.ReadNative(i.StatusParamsPtr).Status;
					IArchiveRecord file = i.Record;
					if (status == FileStatuses.Reading && IsDriveExist(i, activeDeleters)) {
						DateTime lastTimeTemp = file.GetDetails().Timestamps.TimeOfLastRequest;
						bool IsDeletionTimeAchieved = IsTimeToDelete(lastTimeTemp, desc);
						// With UseOnlyActive true only expired files count; with it false only
						// unexpired ones do.
						if (UseOnlyActive != IsDeletionTimeAchieved) {
							break;
						}
						if (lastTimeTemp < minDate) {
							minDate = lastTimeTemp;
							DescriptionToGetNextFile = desc;
						}
						break;
					}
				}
			}
		}
		if (DescriptionToGetNextFile == null) {
			return false;
		}
		
		// The chosen unit is scanned again under its lock, because its contents may have changed
		// after the first lock was released.
		lock (DescriptionToGetNextFile.FileToDeleteForCache_Locker) {
			foreach (ArchiveFile i in DescriptionToGetNextFile.FileToDeleteForCache) {
				FileStatuses status = ArchivedFileRecord.ReadNative(i.StatusParamsPtr).Status;
				IArchiveRecord file = i.Record;
				if (status == FileStatuses.Reading && IsDriveExist(i, activeDeleters)) {
					bool IsDeletionTimeAchieved = IsTimeToDelete(file.GetDetails().Timestamps.TimeOfLastRequest, DescriptionToGetNextFile);
					if (UseOnlyActive != IsDeletionTimeAchieved) {
						break;
					}
					// The file's size is charged to the first repository whose drive matches the
					// file's drive.
					IArchiveRepository FirstInDeleteList = activeDeleters.FirstOrDefault(
						activeDeleter => activeDeleter.Drive.DriveId == i.Record.GetDriveId().DriveId);
					if (FirstInDeleteList == null) {
						break;
					}
					// The file is removed from its unit before it is added to the list, so it sits
					// in only one place.
					DescriptionToGetNextFile.RemoveFileFromDescription(i);
					SetInCommonListFile(i, FirstInDeleteList);
					return true;
				}
			}
		}
		// Reached when the chosen unit no longer has a matching first file.
		return false;
	}

	/// <summary>
	/// StoragePeriod.X is a number of days, and a period of zero or less never expires; with X =
	/// 30, a last request 31 days before DateTime.UtcNow counts as expired.
	/// </summary>
	private static bool IsTimeToDelete(DateTime lastRequest, IStorageUnit desc) {
		double storeDays = desc.StoragePeriod.X;
		return storeDays > 0 && (DateTime.UtcNow - lastRequest).TotalDays > storeDays;
	}

	/// <summary>
	/// A class rather than a struct, so List.Find returns null when no entry matches.
	/// </summary>
	private class QueueEntry {
		public ArchiveFile File;
		public long Size;
		public IArchiveRepository Group;
	}
}
