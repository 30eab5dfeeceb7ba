/*
 * Routes archive operations to an IArchiveManager that subclasses look up by media description or
 * channel GUID; subclasses also supply loading, unloading and time-range queries. Writes apply a
 * drive config to the channel's manager, and reader creation passes through to the manager.
 */
using Gardalor.NewArchive;
using System;

internal abstract class DriveArchiveReaderBase : IArchiveStorage, IMediaWriterTarget, IMediaReaderProvider
{
	protected abstract IArchiveManager GetManager(MediaDescription media);

	protected abstract IArchiveManager GetManager(Guid channelGuid);

	public abstract void LoadArchive();

	public abstract void UnloadAchive();

	public abstract ArchiveTimeRange GetArchiveInfo();

	public void WriteMedia(DriveConfig a)
	{
		// The manager lookup runs between the timer's AddFolder and RemoveFolder calls, with 1500
		// passed to its constructor.
		ArchiveDelayTimer timer = new ArchiveDelayTimer(1500);
		timer.AddFolder("");
		IArchiveManager manager = GetManager(a.ChannelGuid);
		timer.RemoveFolder("ArchiveWriterReadingBase.GetMediaContainer");
		manager.ApplyDriveConfig(a);
	}

	public bool WaitForContainer(Guid cameraGuid, int maxWaitTime = 20000)
	{
		// The manager's TryLockDrive gets the same GUID and wait time, which defaults to 20000.
		return GetManager(cameraGuid).TryLockDrive(cameraGuid, maxWaitTime);
	}

	public IMediaReader<MediaDescription> CreateMediaReader(MediaDescription key, bool noSync = false)
	{
		IArchiveManager manager = GetManager(key);
		if (manager == null)
		{
			// No manager is found for this media, so the caller gets null instead of an exception.
			return null;
		}
		return manager.CreateMediaReader(key, noSync);
	}

}
