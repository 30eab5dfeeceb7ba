namespace Gardalor.NewArchive
{
	/// <summary>
	/// The kind of archive a store, file or channel belongs to; its number names the archive's folder on a drive
	/// (see DriveArchiveStore).
	/// </summary>
	public enum ArchiveTypes
	{
		None,
		Archive,
		ArchiveIndex,
		Audio,
		AUDIO,
		Backup,
		COMMON_VIDEO,
		Database,
		Duplicate,
		Emergency,
		Host,
		Index,
		LiveStandard,
		MAX_QUALITY,
		OPERATIONAL,
		Preview,
		Primary,
		PrimaryStorage,
		Reserve,
		Sound,
		Uptime,
		Video,
		VideoAndMedia,
		VideoArchive,
		Schedule,
		Motiondetection,
		MainArchive,
		CHIPSDevice,
		SecurOS3,
		// The source (unprocessed) video archive a server may also keep: 090's SpecialEventsFinder asks it when the archive info lists it.
		SourceVideoArchive,
		// 065's ArchiveSourceProvider's names of a channel's archives on a server: the event (main) archive, the
		// operational one, the reserving server's; the device's own archive (a value of its own).
		EventArchive = MainArchive,
		OperatorArchive = OPERATIONAL,
		ReservingArchive = Reserve,
		DeviceArchive = SourceVideoArchive + 1,
		// 065's ArchiveFramesReceiver: the two depths of a server's archive asked when the server is given (the second
		// first); values of their own.
		Archive2Depth,
		Archive1Depth,
		// The cloud archive a server may also keep: 081's "motionfragments" reads its motion too when the archive info lists it.
		Cloud,
		// The indexed frame-part links of a channel: 107's CrossCameraStartLinkFinder searches them for a tracking's start (a value of its own).
		FramePartLink,
	}

	/// <summary>
	/// How a time is looked up in an archive: which record or file relative to the given time is wanted.
	/// </summary>
	public enum SearchTypes
	{
		Exact,
		After,
		AfterOrEqual,
		AfterOrEqualFilter,
		Before,
		BeforeOrEqual,
		BeforeOrEqualFilter,
		Backward,
		BackwardFromEverywhere,
		ByWholeFile,
		ConcreteObject,
		CurrentKeyFrame,
		End,
		ExactForward,
		ExactFuture,
		FirstPxl,
		FromStartFile,
		Next,
		NextKeyFrameLocalFps,
		NextRecord,
		PrevPxl,
		PrevRecord,
		StrictNext,
		StrictPrev,
		Nearest,
		// Every record, whatever its time (the RTSP server's archive export).
		All,
		// The gateway's reads (098): the video from a time on (its HLS and raw streams), one frame (its FLV).
		Video,
		OneShot,
		// 065's RemoteArchiveFramesReceiver: a reconnection's plain forward read (Backward's other direction).
		Forward,
	}
}
