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
	public static void StampFrame(RawFrame frame)
	{
		frame.TimeStamp = DateTime.UtcNow;
	}
	#endregion
}
