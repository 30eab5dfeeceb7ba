/*
 * Gives camera stream subclasses per-instance values: two random GUIDs, two tick counters and a
 * settable clock object, plus a static helper that stamps frames with the current UTC time. Its
 * protected properties are aliases that read and write fields of CameraStreamBase, so several
 * names share one backing field and a write through one is seen through the others.
 */
using Gardalor.Frames;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Photometry;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System;

/// <summary>
/// ВНИМАНИЕ!!!!
/// OBSOLETE!!! Сделано для совместимости со старыми классами. Удалить при первой же возможности!
/// </summary>
[Obsolete("Сделано для совместимости со старыми классами, удалить при первой же возможности!", false)]
public abstract class LegacyFrameProvider : CameraStreamBase
{
	protected long startTicks;
	protected long endTicks;

	LegacyObjectStore clock;
	public LegacyObjectStore Clock
	{
		get { return clock; }
		set { clock = value; }
	}

	/// <summary>
	/// Both GUIDs are generated anew for each instance at construction and keep those values unless
	/// a subclass replaces them through the alias properties below.
	/// </summary>
	protected Guid sessionId = Guid.NewGuid();
	protected Guid streamId = Guid.NewGuid();

	#region constructor
	protected LegacyFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) { }

	protected LegacyFrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
		: base(conParams, subParams) { }

	protected LegacyFrameProvider(ConnectionParameters conParams, SubStreamParameters[] subParams)
		: base(conParams, subParams) { }
	#endregion

	#region public methods
	/// <summary>
	/// Overwrites any TimeStamp already on the frame with the UTC time of the call; a null frame
	/// throws NullReferenceException.
	/// </summary>
	public static void StampFrame(RawFrame frame)
	{
		frame.TimeStamp = DateTime.UtcNow;
	}

	// The 006 drivers' names (FrameProviderBase3) for these members.
	public static void PublishRawFrame(RawFrame frame) => StampFrame(frame);
	/// <summary>
	/// StreamId is backed by sessionId and MetadataStreamId by streamId, while FrameTimestamp uses
	/// startTicks and MetadataTimestamp uses endTicks.
	/// </summary>
	protected Guid StreamId { get => sessionId; set => sessionId = value; }
	protected long FrameTimestamp { get => startTicks; set => startTicks = value; }
	protected Guid MetadataStreamId { get => streamId; set => streamId = value; }
	protected long MetadataTimestamp { get => endTicks; set => endTicks = value; }
	protected Gardalor.IBytesMemoryManager ReferencedBytesFactory => memoryManager;
	protected System.Net.NetworkCredential Credentials2 { get => credentials; set => credentials = value; }
	protected string ContentBase { get => auxiliaryLabel; set => auxiliaryLabel = value; }
	/// <summary>
	/// host and hostAddress both map to ipAddress, Path2 and alarmPath to auxiliaryText, and
	/// ContentBase and alarmUrl to auxiliaryLabel, so setting one changes its pair.
	/// </summary>
	protected string host { get => ipAddress; set => ipAddress = value; }
	protected string Path2 { get => auxiliaryText; set => auxiliaryText = value; }
	// 006's Caldabex alarm source's (gardalor.cs MotionAlarmSource) names of the host, port, path and the URL it opens.
	protected string hostAddress { get => ipAddress; set => ipAddress = value; }
	protected int _port { get => port; set => port = value; }
	protected string alarmPath { get => auxiliaryText; set => auxiliaryText = value; }
	protected string alarmUrl { get => auxiliaryLabel; set => auxiliaryLabel = value; }
	#endregion
}
