/*
 * A Torvizo stream variant that sets the server port to 80 before running the shared open, connect
 * and login sequence.
 */
using System.Threading;
using Gardalor.RealTimeFrameProviding;

public class Port80TorvizoStream : TorvizoStreamBase
{
	public Port80TorvizoStream(ConnectionParameters conParams, SubStreamParameters[] subParams) : base(conParams, subParams)
	{
	}

	protected override bool OpenStream(CancellationToken b)
	{
		base.SetServerAndPort(80);
		return base.OpenStream(b);
	}
}
