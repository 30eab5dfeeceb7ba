/*
 * ArchiveReaderBase2 routes read requests to a per-channel IChannelArchive that subclasses resolve
 * either from a stream description or from a storage guid. WriteHistoryTracker holds the
 * FileIdentity of the file being written and two arrays that grow by copying. Marks holds time and
 * offset keys, and Segments holds continuous time ranges. RecordWrite is called once per written
 * chunk and updates CurrentInfo, Marks and Segments in that order, merging entries that lie within
 * 3 seconds of each other.
 */
#region using
using System.Linq;
using System;
using System.Runtime.InteropServices;
namespace Gardalor.NewArchive
{
	using Gardalor;
	#endregion

	#region ArchiveReaderBase2
	internal abstract partial class ArchiveReaderBase2 : IArchiveLoader
	{
		protected abstract IChannelArchive ResolveReader(StreamDescription camera);
		protected abstract IChannelArchive ResolveReader(Guid storageSpaceGuid);

		public abstract void LoadArchive();

		public abstract void UnloadAchive();

		public abstract ArchiveInfo GetArchiveInfo();

		/// <summary>
		/// The container is found through the Guid overload, using the chunk's UniqueMediaKey.
		/// </summary>
		public void ReadMediaContainer(MediaChunk chunk)
		{
			var timer = new ArchiveTimer(1500);
			timer.RegisterPath("");
			var container = ResolveReader(chunk.Description.UniqueMediaKey);
			timer.UnregisterPath("ArchiveWriterReadingBase.GetMediaContainer");
			container.Attach(chunk);
		}

		/// <summary>
		/// The guid serves both to pick the container and as the slot to query; the 20000 ms
		/// default is handed to HasSlot.
		/// </summary>
		public bool IsAvailable(Guid containerGuid, int timeoutMs = 20000)
		{
			return ResolveReader(containerGuid).HasSlot(containerGuid, timeoutMs);
		}

		public Gardalor.NewArchive.IMediaReader<StreamDescription> OpenMediaReader(StreamDescription camera, bool waitingForNextFile = false)
		{
			var container = ResolveReader(camera);
			// An unresolved camera yields null rather than a reader.
			if (container == null)
				return null;
			return container.OpenReader(camera, waitingForNextFile);
		}
	}
	#endregion

	#region WriteHistoryTracker
	internal class WriteHistoryTracker
	{
		public DateRange[] Segments;
		public ChunkTimeKey[] Marks;
		public FileIdentity CurrentInfo;

		/// <summary>
		/// Makes only the first RecordWrite rewrite Created.
		/// </summary>
		private bool justCreated = true;

		public WriteHistoryTracker(FileIdentity currentInfo)
		{
			Segments = new DateRange[] { };
			Marks = new ChunkTimeKey[] { };
			CurrentInfo = currentInfo;
		}

		/// <summary>
		/// OpenRecord passes true for chunks with dependencies; those add no mark, but CurrentInfo
		/// and Segments are still updated.
		/// </summary>
		public void RecordWrite(bool previousFileIsFinished, DateTime time, long size)
		{
			UpdateMoverTimesArray(previousFileIsFinished, time, size);
			UpdateInserterTimesArray(time);
		}

		private void UpdateMoverTimesArray(bool previousFileIsFinished, DateTime time, long size)
		{
			// CurrentInfo
			var info = new ChunkTimeKey(time, size);
			// Created keeps its time but takes the first chunk's offset.
			if (justCreated)
				CurrentInfo = new FileIdentity(
					new ChunkTimeKey(CurrentInfo.Created.Time, size),
					CurrentInfo.Volume,
					CurrentInfo.Length,
					CurrentInfo.VolumeId,
					CurrentInfo.FileId,
					CurrentInfo.Policy);
			justCreated = false;
			// Volume is replaced on every call with the latest chunk's time and offset.
			CurrentInfo = new FileIdentity(
					CurrentInfo.Created,
					info,
					CurrentInfo.Length,
					CurrentInfo.VolumeId,
					CurrentInfo.FileId,
					CurrentInfo.Policy);

			// Marks
			if (previousFileIsFinished)
				return;

			var movTimesArrayEl = Marks;
			var lengthMovTimesArray = movTimesArrayEl.Length;
			// If the second-to-last mark is within 3 s of the new time, the last mark is
			// overwritten. For example, with marks at 00:00 and 00:01, a new key at 00:02 lies 2 s
			// from 00:00 and replaces the 00:01 mark.
			if (lengthMovTimesArray >= 2
				&& Math.Abs((movTimesArrayEl[movTimesArrayEl.Length - 2].Time - time).TotalSeconds) < 3)
				movTimesArrayEl[movTimesArrayEl.Length - 1] = info;
			else
				MoverArrayAddElement(lengthMovTimesArray, info);
		}

		private void UpdateInserterTimesArray(DateTime lastUpdate)
		{
			var insTimesArr = Segments;
			if (insTimesArr.Length < 1)
			{
				InserterArrayAddElement(lastUpdate);
				return;
			}

			// A write within 3 s of the last segment's end extends that segment. For example, an
			// end of 10:00:05 and a write at 10:00:07 give a range ending at 10:00:07; a larger
			// gap starts a new zero-length range.
			if (Math.Abs((insTimesArr.Last().End - lastUpdate).TotalSeconds) < 3)
				insTimesArr[insTimesArr.Length - 1] = new DateRange(insTimesArr.Last().Start, lastUpdate);
			else
				InserterArrayAddElement(lastUpdate);
		}

		/// <summary>
		/// length must equal Marks.Length, as the caller passes it.
		/// </summary>
		private void MoverArrayAddElement(int length, ChunkTimeKey el)
		{
			var newTimesArray = new ChunkTimeKey[length + 1];
			Array.Copy(Marks, newTimesArray, length);
			newTimesArray[length] = el;
			Marks = newTimesArray;
		}

		private void InserterArrayAddElement(DateTime lastUpdate)
		{
			var insTimesArr = Segments;
			var newInsTimesArr = new DateRange[insTimesArr.Length + 1];
			Array.Copy(insTimesArr, newInsTimesArr, insTimesArr.Length);
			newInsTimesArr[insTimesArr.Length] = new DateRange(lastUpdate, lastUpdate);
			Segments = newInsTimesArr;
		}
	}
	#endregion
}
