/*
 * A StorageSequence that also acts as a file catalog for one description key. It keeps a native
 * handle to a current entry and wraps it into a FileAccessEvent on demand. Its description is read
 * from the download registry by the media key. RemoveFile attaches the event through the base
 * sequence and stores the event's pointer as current, while ClearFiles only resets that handle.
 */
using Gardalor.NewArchive;
using System;
internal class DescriptionFilesCache : StorageSequence, IFileCatalog
{
    private readonly IDownloadRegistry _mediaDescriptionsInfo;
    private readonly IDeepnessCalculator _deepnessCalculator;
    private IntPtr _nativeHandle;
    private ArchiveMediaDescriptionKey _description;
    private readonly object _syncRoot = new object();
    public FileAccessEvent GetCurrentEntry()
    {
        if (this._nativeHandle == IntPtr.Zero)
        {
            return null;
        }
        // Each call builds a new FileAccessEvent from the handle; it returns null while no handle
        // is set.
        return new FileAccessEvent(ArchiveRecord.FromNative(this._nativeHandle), this._nativeHandle);
    }
    public object GetSyncRoot()
    {
        return this._syncRoot;
    }
    public PointD GetDescription()
    {
        StoredRecord storedRecord;
        // The key is an ArchiveMediaDescriptionKey, so this is the exact-index lookup; its result
        // is ignored, and on a miss the Kind of whatever record comes back is returned
        // (MediaDescriptionStore supplies its empty record).
        this._mediaDescriptionsInfo.TryGetEntry(this.GetMediaKey(), out storedRecord);
        return storedRecord.Kind;
    }
    public ArchiveMediaDescriptionKey GetMediaKey()
    {
        return this._description;
    }
    private void SetMediaKey(ArchiveMediaDescriptionKey value)
    {
        this._description = value;
    }
    public FileAccessEvent GetFirstEntry()
    {
        return this.FirstEntry;
    }
    public FileAccessEvent GetLastEntry()
    {
        return this.LastEntry;
    }

    public DescriptionFilesCache(ArchiveMediaDescriptionKey description, IDownloadRegistry mediaDescriptionsInfo, IDriveAvailability driveAvailability, IDeepnessCalculator deepnessCalculator) : base(driveAvailability)
    {
        // Only the registry is checked for null; the calculator is stored as given and is first
        // used in CalculateMaxHoleSizeInDays.
        if (mediaDescriptionsInfo == null)
        {
            throw new System.ArgumentNullException("mediaDescriptionsInfo");
        }
        this.SetMediaKey(description);
        this._mediaDescriptionsInfo = mediaDescriptionsInfo;
        this._deepnessCalculator = deepnessCalculator;
    }

    public void RemoveFile(FileAccessEvent fileEvent)
    {
        this.AttachFile(fileEvent);
        this._nativeHandle = fileEvent.Pointer;
    }
    public void ClearFiles()
    {
        this._nativeHandle = IntPtr.Zero;
    }
    protected override double CalculateMaxHoleSizeInDays()
    {
        // Only the Guid of the media key is passed, so every index of the same media gets the same
        // value.
        Guid uniqueMediaKey = this.GetMediaKey().ArchiveKey.UniqueMediaKey;
        return this._deepnessCalculator.GetArchiveMaxHoleSizeForDeepnessCalculationInDays(uniqueMediaKey);
    }
}
