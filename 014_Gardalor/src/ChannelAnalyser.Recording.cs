using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The analyser's recording: a channel whose archive is on (SecChannel.ArchiveEnabled, the flag under which the
/// real-time channel manager attaches the archive queues) hands each frame the analyser takes from its archived
/// stream and its sound queue to the archive it was made with (ArchiveWriter), through the channel's frames writer
/// stream (CreateFramesWriterStream, made on the first frame); the channel's events go to the same archive.
/// </summary>
internal partial class ChannelAnalyser
{
	private ArchiveFramesWriter _framesWriter;

	private void RecordFrame(FrameRef frame)
	{
		if (_archiveWriter == null || _channelDef == null || !_channelDef.ArchiveEnabled)
			return;
		if (_channelStreams.Channel != null && !_channelStreams.Channel.IsRecording())
			return;
		if (_framesWriter == null)
			_framesWriter = _archiveWriter.CreateFramesWriterStream(ArchiveTypes.Video, ChannelId);
		_framesWriter.TryWriteAsync(frame.FrameWrapper);
	}

	/// <summary>
	/// An event the channel hands the analyser (its event queue, attached to the channel by ServerHost.InitOneChannel)
	/// goes to the archive it was made with, for the events database (IWriteEventAsync, as the archive engine takes it).
	/// </summary>
	private void RecordEvent(CoreEvent coreEvent)
	{
		if (_archiveWriter != null)
			_archiveWriter.WriteEventAsync(coreEvent);
	}
}
