using System.Threading;
using Gardalor.RealTimeFrameProviding;

public class Port80TorvizoStream : TorvizoStreamBase
{
	public Port80TorvizoStream(ConnectionParameters conParams, SubStreamParameters[] subParams) : base(conParams, subParams)
	{
	}

	protected override bool TryOpen(CancellationToken b)
	{
		base._B9diI2TsLT9N6WWVZLCQoc1DTjq(80);
		return base.TryOpen(b);
	}
}
