/*
 * Builds the MJPEG request path from the sub-stream settings: profile 1 for the main stream and 2
 * otherwise, with the audio flag following the sound setting.
 */
using Gardalor.RealTimeFrameProviding;

internal class IpcamMjpegStream : MjpegStream6
{
	public IpcamMjpegStream(ConnectionParameters conParams, SubStreamParameters subParams) :
		base(conParams, subParams)
	{ }

	protected override string GetMediaPath()
	{
		var profileId = subParams.StreamType == Gardalor.StreamTypes.Main ? "1" : "2";
		var audioStream = conParams.IsSoundOn ? "1" : "0";
		return string.Format("/ipcam/stream.cgi?nowprofileid={0}&audiostream={1}", profileId, audioStream);
	}
}
