/*
 * Supplies the stream path and port for the base stream provider: the main stream uses /av0_0,
 * every other stream type uses /av0_1, both over TCP port 554.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal class AvStreamProvider : BaseAvStreamProvider
{
	public AvStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

	protected override string GetMediaPath()
	{
		if (SubParams.StreamType == Gardalor.StreamTypes.Main)
		{
			return "/av0_0";
		}
		return "/av0_1";
	}

	protected override int GetTcpPort()
	{
		return 554;
	}
}
