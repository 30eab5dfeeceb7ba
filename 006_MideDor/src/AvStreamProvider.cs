using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal class AvStreamProvider : BaseAvStreamProvider
{
	public AvStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

	protected override string GetStreamPath()
	{
		// Main stream uses av0_0; every other sub-stream uses av0_1.
		if (SubParams.StreamType == StreamTypes.Main)
		{
			return "/av0_0";
		}
		return "/av0_1";
	}

	protected override int GetDefaultPort()
	{
		return 554;
	}
}
