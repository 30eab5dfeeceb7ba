/*
 * Drops the first four bytes of each video chunk and then passes it to the base handler; a null
 * chunk passes through unchanged.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel;

public class HeaderStrippingCameraProvider : CgiCameraFrameProvider
{
	public HeaderStrippingCameraProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}

	protected override void OnVideoData(ByteDataChunk chunk, bool isKeyFrame, double timestamp)
	{
		if (chunk == null)
		{
			base.OnVideoData(null, isKeyFrame, timestamp);
			return;
		}
		// The chunk is narrowed in place by its offset and length.
		chunk.BeginOffset += 4;
		chunk.Length -= 4;
		base.OnVideoData(chunk, isKeyFrame, timestamp);
	}
}
