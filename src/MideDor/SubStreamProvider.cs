/*
 * Sub-stream provider that adds only a constructor forwarding connection and sub-stream parameters
 * to its base.
 */
using Basic.Net;

using Gardalor.RealTimeFrameProviding;

using Gardalor.Frames;

namespace Midedor
{
	public class SubStreamProvider
		: StreamProviderBase12
	{
		public SubStreamProvider( ConnectionParameters conParams, SubStreamParameters subParams )
			: base( conParams, subParams )
		{
		}
	}
}
