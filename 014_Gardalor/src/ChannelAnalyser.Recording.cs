using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The analyser's recording: a channel whose archive is on (SecChannel.ArchiveEnabled, the flag under which the
/// real-time channel manager attaches the archive queues) hands each frame the analyser takes from its archived
/// stream and its sound queue to the archive it was made with (ArchiveWriter), through the channel's frames writer
/// stream (CreateFramesWriterStream, made on the first frame).
/// </summary>
internal partial class ChannelAnalyser
{
	private ArchiveFramesWriter _framesWriter;

	private void RecordFrame(FrameRef frame)
	{
		if (_archiveWriter == null || _channelDef == null || !_channelDef.ArchiveEnabled)
			return;
		if (_framesWriter == null)
			_framesWriter = _archiveWriter.CreateFramesWriterStream(ArchiveTypes.Video, ChannelId);
		_framesWriter.TryWriteAsync(frame.FrameWrapper);
	}
}
