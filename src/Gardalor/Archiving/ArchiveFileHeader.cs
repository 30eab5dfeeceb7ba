/*
 * Keeps the metadata header of one archive file: file-wide time and byte-position bounds for
 * image, sound and event data, plus one ArchiveFileHeaderItem per source holding that source's own
 * first, last and first-independent positions, times and frame ids. UpdateHeaderInfo and
 * UpdateEventInfo widen these bounds as frames or events are reported, create a source entry the
 * first time a source id appears, and set the changed flag whenever any stored value actually
 * differs. The Get methods look a source up by id and choose the image or sound field from the
 * frame type. They return null, or FrameId.Empty, for an unknown source or any other frame type.
 * Every header member locks the header instance itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Archiving
{
    /// <summary>
    /// Per-source record stored in ArchiveFileHeader.channelsMap. It has no locking of its own. The
    /// header reads and writes it inside lock(this), except for callers that take an item through
    /// GetHeaderItem_THREAD_UNSAFE.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ArchiveFileHeaderItem
    {
        /// <summary>
        /// Set by the constructor; it matches the key under which the header stores this item.
        /// </summary>
        Guid srcId;
        public Guid SrcId
        {
            get { return srcId; }
            set { srcId = value; }
        }

        string chName;
        public string ChName
        {
            get { return chName; }
            set { chName = value; }
        }

        ArchiveChannelType archiveChannelType;
        public ArchiveChannelType ArchiveChannelType
        {
            get { return archiveChannelType; }
            set { archiveChannelType = value; }
        }

        /// <summary>
        /// Lowest byte position seen for an image frame of this source. FirstFrameDateTime is the
        /// time of that same frame, so it is not necessarily the earliest time.
        /// </summary>
        long? firstFramePosition;
        public long? FirstFramePosition
        {
            get { return firstFramePosition; }
            set { firstFramePosition = value; }
        }

		DateTime? firstFrameDateTime;
		public DateTime? FirstFrameDateTime
		{
			get { return firstFrameDateTime; }
			set { firstFrameDateTime = value; }
		}

        /// <summary>
        /// Considers only frames reported with isIndependent true. It stays null while none has
        /// arrived, even if dependent frames are recorded.
        /// </summary>
        long? firstIndependentFramePosition;
        public long? FirstIndependentFramePosition
        {
            get { return firstIndependentFramePosition; }
            set { firstIndependentFramePosition = value; }
        }

		DateTime? firstIndependentFrameDateTime;
		public DateTime? FirstIndependentFrameDateTime
		{
			get { return firstIndependentFrameDateTime; }
			set { firstIndependentFrameDateTime = value; }
		}

		/// <summary>
		/// Highest image position seen for this source, paired with the time of the frame at that
		/// position.
		/// </summary>
		long? lastFramePosition;
		public long? LastFramePosition
		{
			get { return lastFramePosition; }
			set { lastFramePosition = value; }
		}

		DateTime? lastFrameDateTime;
		public DateTime? LastFrameDateTime
		{
			get { return lastFrameDateTime; }
			set { lastFrameDateTime = value; }
		}

		/// <summary>
		/// Overwritten on every image frame, whatever its position. It can therefore name a
		/// different frame than the one at LastFramePosition when frames arrive out of position
		/// order.
		/// </summary>
		FrameId lastFrameId;
		public FrameId LastFrameId
		{
			get { return lastFrameId; }
			set { lastFrameId = value; }
		}

        /// <summary>
        /// The sound fields below follow the same rules as the image fields above, but only Sound
        /// frames update them.
        /// </summary>
        long? firstSoundFramePosition;
        public long? FirstSoundFramePosition
        {
            get { return firstSoundFramePosition; }
            set { firstSoundFramePosition = value; }
        }

        DateTime? firstSoundFrameDateTime;
        public DateTime? FirstSoundFrameDateTime
        {
            get { return firstSoundFrameDateTime; }
            set { firstSoundFrameDateTime = value; }
        }
        
        long? firstSoundIndependentFramePosition;
        public long? FirstSoundIndependentFramePosition
        {
            get { return firstSoundIndependentFramePosition; }
            set { firstSoundIndependentFramePosition = value; }
        }

        DateTime? firstSoundIndependentFrameDateTime;
        public DateTime? FirstSoundIndependentFrameDateTime
        {
            get { return firstSoundIndependentFrameDateTime; }
            set { firstSoundIndependentFrameDateTime = value; }
        }

        long? lastSoundFramePosition;
        public long? LastSoundFramePosition
        {
            get { return lastSoundFramePosition; }
            set { lastSoundFramePosition = value; }
        }

        DateTime? lastSoundFrameDateTime;
        public DateTime? LastSoundFrameDateTime
        {
            get { return lastSoundFrameDateTime; }
            set { lastSoundFrameDateTime = value; }
        }

        /// <summary>
        /// Like LastFrameId, it takes the id of the most recently reported sound frame, not the one
        /// at the highest position.
        /// </summary>
        FrameId lastSoundFrameId;
        public FrameId LastSoundFrameId
        {
            get { return lastSoundFrameId; }
            set { lastSoundFrameId = value; }
        }

        /// <summary>
        /// Neither update method in the header writes the face, index or moving-object bounds
        /// below. They change only through their setters.
        /// </summary>
        DateTime? firstFaceTime;
        public DateTime? FirstFaceTime
        {
            get { return firstFaceTime; }
            set { firstFaceTime = value; }
        }

        DateTime? lastFaceTime;
        public DateTime? LastFaceTime
        {
            get { return lastFaceTime; }
            set { lastFaceTime = value; }
        }

        DateTime? firstIndexTime;
        public DateTime? FirstIndexTime
        {
            get { return firstIndexTime; }
            set { firstIndexTime = value; }
        }

        DateTime? lastIndexTime;
        public DateTime? LastIndexTime
        {
            get { return lastIndexTime; }
            set { lastIndexTime = value; }
        }

        DateTime? firstMovingObjectTime;
        public DateTime? FirstMovingObjectTime
        {
            get { return firstMovingObjectTime; }
            set { firstMovingObjectTime = value; }
        }

        DateTime? lastMovingObjectTime;
        public DateTime? LastMovingObjectTime
        {
            get { return lastMovingObjectTime; }
            set { lastMovingObjectTime = value; }
        }

        /// <summary>
        /// Earliest and latest times passed to UpdateEventInfo for this source, using the same
        /// null-or-widen rule as the frame bounds.
        /// </summary>
        DateTime? firstEventDateTime;
        public DateTime? FirstEventDateTime
        {
            get { return firstEventDateTime; }
            set { firstEventDateTime = value; }
        }

        DateTime? lastEventDateTime;
        public DateTime? LastEventDateTime
        {
            get { return lastEventDateTime; }
            set { lastEventDateTime = value; }
        }

        /// <summary>
        /// Only the id is set; every bound starts null, meaning nothing has been recorded yet.
        /// </summary>
        public ArchiveFileHeaderItem(Guid srcId)
		{
            SrcId = srcId;
        }
    }
    
    [Serializable]
    [GardalorSerializable]
    public class ArchiveFileHeader
	{
 		/// <summary>
 		/// A new header takes this value as its version.
 		/// </summary>
 		public const double FileVersion = 1.24;

        double version = FileVersion;
        public double Version
        {
            get { lock (this) { return version; } }
            // Marks the header changed only when the new value differs, so assigning the same
            // version does not force a rewrite.
            set
            {
                lock (this)
                {
                    if (version != value)
                    {
                        changed = true;
                        version = value;
                    }
                }
            }
        }

        /// <summary>
        /// FileId and LogicDriveId come only from the constructor and have no setters.
        /// </summary>
        Guid fileId;
        public Guid FileId
        {
            get { lock (this) { return fileId; } }
        }

        Guid logicDriveId;
        public Guid LogicDriveId
        {
            get { lock (this) { return logicDriveId; } }
        }

		/// <summary>
		/// Unlike Version and IsStub, assigning DbId never sets changed.
		/// </summary>
		Guid dbId;
		public Guid DbId
		{
			get { lock (this) { return dbId; } }
			set { lock (this) { dbId = value; } }
		}

		bool? isStub;//если null, то значит не знаем заглушка или нет
		public bool? IsStub
		{
			get { lock (this) { return isStub; } }
			set
			{
				lock (this)
				{
					// A nullable comparison, so moving from null to false counts as a change and
					// marks the header changed.
					if (isStub != value)
					{
						changed = true;
						isStub = value;
					}
				}
			}
		}

        /// <summary>
        /// Earliest and latest image frame times across all sources. UpdateHeaderInfo tracks them
        /// apart from the position bounds because a lower position can carry a later time.
        /// </summary>
        DateTime? minDateTime;
        public DateTime? MinDateTime
        {
            get { lock (this) { return minDateTime; } }
            set { lock (this) { minDateTime = value; } }
        }

        DateTime? maxDateTime;
        public DateTime? MaxDateTime
        {
            get { lock (this) { return maxDateTime; } }
            set { lock (this) { maxDateTime = value; } }
        }

        /// <summary>
        /// File-wide lowest image position, with the time of that frame. The direct setters here
        /// and below do not mark the header changed.
        /// </summary>
        long? firstFramePosition;
        public long? FirstFramePosition
        {
            get { lock (this) { return firstFramePosition; } }
            set { lock (this) { firstFramePosition = value; } }
        }

		DateTime? firstFrameDateTime;
		public DateTime? FirstFrameDateTime
		{
			get { lock (this) { return firstFrameDateTime; } }
			set { lock (this) { firstFrameDateTime = value; } }
		}

        /// <summary>
        /// File-wide highest image position across all sources, with the time of the frame at that
        /// position.
        /// </summary>
        long? lastFramePosition;
        public long? LastFramePosition
        {
            get { lock (this) { return lastFramePosition; } }
            set { lock (this) { lastFramePosition = value; } }
        }

        DateTime? lastFrameDateTime;
        public DateTime? LastFrameDateTime
        {
            get { lock (this) { return lastFrameDateTime; } }
            set { lock (this) { lastFrameDateTime = value; } }
        }

        /// <summary>
        /// Starts at 1048576 rather than zero. No method in the header advances it; only its setter
        /// changes it.
        /// </summary>
        long filePosition = 1048576L;
        public long FilePosition
        {
            get { lock (this) { return filePosition; } }
            set { lock (this) { filePosition = value; } }
        }

	    /// <summary>
	    /// Sound counterparts of the image bounds above, updated only by the Sound branch of
	    /// UpdateHeaderInfo.
	    /// </summary>
	    DateTime? minSoundDateTime;
	    public DateTime? MinSoundDateTime
	    {
	        get { lock (this) { return minSoundDateTime; } }
	        set { lock (this) { minSoundDateTime = value; } }
	    }

	    DateTime? maxSoundDateTime;
	    public DateTime? MaxSoundDateTime
	    {
	        get { lock (this) { return maxSoundDateTime; } }
	        set { lock (this) { maxSoundDateTime = value; } }
	    }

	    long? firstSoundFramePosition;
	    public long? FirstSoundFramePosition
	    {
	        get { lock (this) { return firstSoundFramePosition; } }
	        set { lock (this) { firstSoundFramePosition = value; } }
	    }

	    DateTime? firstSoundFrameDateTime;
	    public DateTime? FirstSoundFrameDateTime
	    {
	    	get { lock (this) { return firstSoundFrameDateTime; } }
			set { lock (this) { firstSoundFrameDateTime = value; } }
		}

	    long? lastSoundFramePosition;
	    public long? LastSoundFramePosition
	    {
	        get { lock (this) { return lastSoundFramePosition; } }
	        set { lock (this) { lastSoundFramePosition = value; } }
	    }

	    DateTime? lastSoundFrameDateTime;
	    public DateTime? LastSoundFrameDateTime
	    {
	        get { lock (this) { return lastSoundFrameDateTime; } }
	        set { lock (this) { lastSoundFrameDateTime = value; } }
	    }

        /// <summary>
        /// Starts at the same 1048576 as filePosition and likewise changes only through its setter.
        /// </summary>
        long fileSoundPosition = 1048576L;
        public long FileSoundPosition
	    {
	        get { lock (this) { return fileSoundPosition; } }
	        set { lock (this) { fileSoundPosition = value; } }
	    }

        /// <summary>
        /// Event time bounds across all sources, widened by UpdateEventInfo.
        /// </summary>
        DateTime? minEventDateTime;
        public DateTime? MinEventDateTime
        {
            get { lock (this) { return minEventDateTime; } }
            set { lock (this) { minEventDateTime = value; } }
        }

        DateTime? maxEventDateTime;
        public DateTime? MaxEventDateTime
        {
            get { lock (this) { return maxEventDateTime; } }
            set { lock (this) { maxEventDateTime = value; } }
        }

        /// <summary>
        /// Entries are added by the update methods and never removed here. ChannelsGuids builds a
        /// new list under the lock, so callers can enumerate it after the lock is released.
        /// </summary>
        Dictionary<Guid, ArchiveFileHeaderItem> channelsMap = new Dictionary<Guid, ArchiveFileHeaderItem>();
        public List<Guid> ChannelsGuids
        {
            get { lock (this) { return channelsMap.Keys.ToList(); } }
        }

        /// <summary>
        /// Kept out of serialization. It starts true, so a freshly constructed header reports that
        /// it needs writing until a caller clears it.
        /// </summary>
        [NonSerialized]
        bool changed = true;
        public bool Changed
        {
            get { lock (this) { return changed; } }
            set { lock (this) { changed = value; } }
        }

        public ArchiveFileHeader(Guid fileId, Guid logicDriveId)
		{
            this.fileId = fileId;
            this.logicDriveId = logicDriveId;
        }

        /// <summary>
        /// Returns the stored item itself, not a copy, or null for an unknown id. The lock covers
        /// only the lookup, so any reads or writes on the returned item happen outside it.
        /// </summary>
        public ArchiveFileHeaderItem GetHeaderItem_THREAD_UNSAFE(Guid channelId)
        {
            lock (this)
            {
                if (channelsMap.ContainsKey(channelId))
                    return channelsMap[channelId];

                return null;
            }
        }

        /// <summary>
        /// Image maps to LastFramePosition and Sound to LastSoundFramePosition. Any other frame
        /// type falls out of the switch and returns null, the same as an unknown source.
        /// </summary>
        public long? GetLastFramePosition(Guid srcId, FrameTypes frameType)
        {
            lock (this)
            {
                if (channelsMap.ContainsKey(srcId))
                {
                    switch (frameType)
                    {
                        case FrameTypes.Image:
                            return channelsMap[srcId].LastFramePosition;
                        case FrameTypes.Sound:
                            return channelsMap[srcId].LastSoundFramePosition;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// FrameId.Empty stands in for "none" here, because FrameId is returned directly rather
        /// than as a nullable value.
        /// </summary>
        public FrameId GetLastFrameId(Guid srcId, FrameTypes frameType)
        {
            lock (this)
            {
                if (channelsMap.ContainsKey(srcId))
                {
                    switch (frameType)
                    {
                        case FrameTypes.Image:
                            return channelsMap[srcId].LastFrameId;
                        case FrameTypes.Sound:
                            return channelsMap[srcId].LastSoundFrameId;
                    }
                }

                return FrameId.Empty;
            }
        }

        /// <summary>
        /// The time of the frame at the highest recorded position for the chosen frame type, not
        /// the latest time seen.
        /// </summary>
        public DateTime? GetLastFrameDateTime(Guid srcId, FrameTypes frameType)
        {
            lock (this)
            {
                if (channelsMap.ContainsKey(srcId))
                {
                    switch (frameType)
                    {
                        case FrameTypes.Image:
                            return channelsMap[srcId].LastFrameDateTime;
                        case FrameTypes.Sound:
                            return channelsMap[srcId].LastSoundFrameDateTime;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The lowest recorded position for the source and frame type, or null.
        /// </summary>
        public long? GetFirstFramePosition(Guid srcId, FrameTypes frameType)
        {
            lock (this)
            {
                if (channelsMap.ContainsKey(srcId))
                {
                    switch (frameType)
                    {
                        case FrameTypes.Image:
                            return channelsMap[srcId].FirstFramePosition;
                        case FrameTypes.Sound:
                            return channelsMap[srcId].FirstSoundFramePosition;
                    }
                }

                return null;
            }
        }

        public DateTime? GetFirstFrameDateTime(Guid srcId, FrameTypes frameType)
        {
            lock (this)
            {
                if (channelsMap.ContainsKey(srcId))
                {
                    switch (frameType)
                    {
                        case FrameTypes.Image:
                            return channelsMap[srcId].FirstFrameDateTime;
                        case FrameTypes.Sound:
                            return channelsMap[srcId].FirstSoundFrameDateTime;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Null when no independent frame of that type has been reported, even if other frames have
        /// been.
        /// </summary>
        public long? GetFirstIndependentFramePosition(Guid srcId, FrameTypes frameType)
        {
            lock (this)
            {
                if (channelsMap.ContainsKey(srcId))
                {
                    switch (frameType)
                    {
                        case FrameTypes.Image:
                            return channelsMap[srcId].FirstIndependentFramePosition;
                        case FrameTypes.Sound:
                            return channelsMap[srcId].FirstSoundIndependentFramePosition;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Pairs with GetFirstIndependentFramePosition: it is the time of that same independent
        /// frame.
        /// </summary>
        public DateTime? GetFirstIndependentFrameDateTime(Guid srcId, FrameTypes frameType)
        {
            lock (this)
            {
                if (channelsMap.ContainsKey(srcId))
                {
                    switch (frameType)
                    {
                        case FrameTypes.Image:
                            return channelsMap[srcId].FirstIndependentFrameDateTime;
                        case FrameTypes.Sound:
                            return channelsMap[srcId].FirstSoundIndependentFrameDateTime;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Folds one frame into the file-wide and per-source bounds. For example, an image frame at
        /// position 500 and 10:00:05, followed by one at position 200 and 10:00:07, leaves
        /// minDateTime 10:00:05 and maxDateTime 10:00:07. It also leaves firstFramePosition 200
        /// with time 10:00:07, and lastFramePosition 500 with time 10:00:05. Frame types other than
        /// Image and Sound update no bounds.
        /// </summary>
        public void UpdateHeaderInfo(Guid srcId, FrameId frameId, long position, DateTime time, bool isIndependent, string chName, FrameTypes frameType, ArchiveChannelType archiveChannelType)
        {
            lock (this)
            {
                switch (frameType)
                {
                    case FrameTypes.Image:

                        // Comparisons with null are false, so the explicit null test is what lets
                        // the first frame seed each bound.
                        if (minDateTime == null || minDateTime > time)
                        {
                            minDateTime = time;
                            changed = true;
                        }

                        if (maxDateTime == null || maxDateTime < time)
                        {
                            maxDateTime = time;
                            changed = true;
                        }

                        // Strict comparison: a later frame at an equal position keeps the time
                        // recorded by the first one.
                        if (firstFramePosition == null || firstFramePosition > position)
                        {
                            firstFramePosition = position;
                            firstFrameDateTime = time;

                            changed = true;
                        }

                        if (lastFramePosition == null || lastFramePosition < position)
                        {
                            lastFramePosition = position;
                            lastFrameDateTime = time;
                            changed = true;
                        }

                        //solid
                        if (!channelsMap.ContainsKey(srcId))
                        {
                            // Created on the first frame from this source, so the indexer lookups
                            // below cannot throw for a missing key.
                            channelsMap.Add(srcId, new ArchiveFileHeaderItem(srcId));
                            changed = true;
                        }

                        // Assigned without comparison and without setting changed, so a new frame
                        // id alone does not mark the header changed.
                        channelsMap[srcId].LastFrameId = frameId;

                        if (channelsMap[srcId].FirstFramePosition == null || channelsMap[srcId].FirstFramePosition > position)
                        {
                            channelsMap[srcId].FirstFramePosition = position;
                            channelsMap[srcId].FirstFrameDateTime = time;
                            changed = true;
                        }

                        //independent
                        if (isIndependent && (channelsMap[srcId].FirstIndependentFramePosition == null || channelsMap[srcId].FirstIndependentFramePosition > position))
                        {
                            // Reached only for independent frames that sit below the current first
                            // independent position, or when none is recorded yet.
                            channelsMap[srcId].FirstIndependentFramePosition = position;
                            channelsMap[srcId].FirstIndependentFrameDateTime = time;
                            changed = true;
                        }

                        //last
                        if (channelsMap[srcId].LastFramePosition == null || channelsMap[srcId].LastFramePosition < position)
                        {
                            // Uses strict comparison: a repeat of the current last position keeps
                            // the earlier frame's time.
                            channelsMap[srcId].LastFramePosition = position;
                            channelsMap[srcId].LastFrameDateTime = time;
                            changed = true;
                        }

                        // The name always follows the latest reported frame. The header is marked
                        // changed only when the name differs.
                        if (channelsMap[srcId].ChName != chName)
                        {
                            channelsMap[srcId].ChName = chName;
                            changed = true;
                        }
                        break;
                    // Mirrors the Image branch field for field, using the sound bounds and
                    // LastSoundFrameId.
                    case FrameTypes.Sound:
                        if (minSoundDateTime == null || minSoundDateTime > time)
                        {
                            minSoundDateTime = time;
                            changed = true;
                        }

                        if (maxSoundDateTime == null || maxSoundDateTime < time)
                        {
                            maxSoundDateTime = time;
                            changed = true;
                        }

                        if (firstSoundFramePosition == null || firstSoundFramePosition > position)
                        {
                            firstSoundFramePosition = position;
                            firstSoundFrameDateTime = time;

                            changed = true;
                        }

                        if (lastSoundFramePosition == null || lastSoundFramePosition < position)
                        {
                            lastSoundFramePosition = position;
                            lastSoundFrameDateTime = time;
                            changed = true;
                        }

                        //solid
                        if (!channelsMap.ContainsKey(srcId))
                        {
                            channelsMap.Add(srcId, new ArchiveFileHeaderItem(srcId));
                            changed = true;
                        }

                        channelsMap[srcId].LastSoundFrameId = frameId;

                        if (channelsMap[srcId].FirstSoundFramePosition == null || channelsMap[srcId].FirstSoundFramePosition > position)
                        {
                            channelsMap[srcId].FirstSoundFramePosition = position;
                            channelsMap[srcId].FirstSoundFrameDateTime = time;
                            changed = true;
                        }

                        //independent
                        if (isIndependent && (channelsMap[srcId].FirstSoundIndependentFramePosition == null || channelsMap[srcId].FirstSoundIndependentFramePosition > position))
                        {
                            channelsMap[srcId].FirstSoundIndependentFramePosition = position;
                            channelsMap[srcId].FirstSoundIndependentFrameDateTime = time;
                            changed = true;
                        }

                        //last
                        if (channelsMap[srcId].LastSoundFramePosition == null || channelsMap[srcId].LastSoundFramePosition < position)
                        {
                            channelsMap[srcId].LastSoundFramePosition = position;
                            channelsMap[srcId].LastSoundFrameDateTime = time;
                            changed = true;
                        }

                        if (channelsMap[srcId].ChName != chName)
                        {
                            channelsMap[srcId].ChName = chName;
                            changed = true;
                        }
                        break;
                }

                // The entry exists after either branch. For other frame types, the channel type is
                // updated only if an earlier call already created the entry.
                if (channelsMap.ContainsKey(srcId) && archiveChannelType != channelsMap[srcId].ArchiveChannelType)
                {
                    channelsMap[srcId].ArchiveChannelType = archiveChannelType;
                    changed = true;
                }
            }
        }

        /// <summary>
        /// Widens the event bounds and creates the source entry if it is missing. A source can
        /// therefore appear in ChannelsGuids with events but no frame positions. Its name and
        /// channel type are left untouched.
        /// </summary>
        public void UpdateEventInfo(Guid srcId, DateTime time)
        {
            lock (this)
            {
                if (minEventDateTime == null || minEventDateTime > time)
                {
                    minEventDateTime = time;
                    changed = true;
                }

                if (maxEventDateTime == null || maxEventDateTime < time)
                {
                    maxEventDateTime = time;
                    changed = true;
                }

                if (!channelsMap.ContainsKey(srcId))
                {
                    channelsMap.Add(srcId, new ArchiveFileHeaderItem(srcId));
                    changed = true;
                }

                // Same null-or-widen rule as the frame bounds. For a new entry both event times
                // are null, so the first event sets both of them.
                if (channelsMap[srcId].FirstEventDateTime == null || channelsMap[srcId].FirstEventDateTime > time)
                {
                    channelsMap[srcId].FirstEventDateTime = time;
                    changed = true;
                }

                if (channelsMap[srcId].LastEventDateTime == null || channelsMap[srcId].LastEventDateTime < time)
                {
                    channelsMap[srcId].LastEventDateTime = time;
                    changed = true;
                }
            }
        }

        /// <summary>
        /// The fileId argument is used rather than the header's own FileId, and Guid.Empty yields
        /// null. A link needs both the first image time and the first image position; if either is
        /// missing, the result is null.
        /// </summary>
        public FrameLink GetFirstFrameLink(Guid srcId, Guid fileId)
        {
            lock (this)
            {
                if (channelsMap.ContainsKey(srcId))
                {
                    if (channelsMap[srcId].FirstFrameDateTime.HasValue)
                    {
                        if (channelsMap[srcId].FirstFramePosition.HasValue && fileId != Guid.Empty)
                            return new FrameLink(srcId, channelsMap[srcId].FirstFrameDateTime.Value, ArchivePos.GetBytesFromPos(fileId, channelsMap[srcId].FirstFramePosition.Value));
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Same as GetFirstFrameLink but built from the source's first sound frame time and
        /// position.
        /// </summary>
        public FrameLink GetFirstSoundFrameLink(Guid srcId, Guid fileId)
        {
            lock (this)
            {
                if (channelsMap.ContainsKey(srcId))
                {
                    if (channelsMap[srcId].FirstSoundFrameDateTime.HasValue)
                    {
                        if (channelsMap[srcId].FirstSoundFramePosition.HasValue && fileId != Guid.Empty)
                            return new FrameLink(srcId, channelsMap[srcId].FirstSoundFrameDateTime.Value, ArchivePos.GetBytesFromPos(fileId, channelsMap[srcId].FirstSoundFramePosition.Value));
                    }
                }

                return null;
            }
        }
    }
}
