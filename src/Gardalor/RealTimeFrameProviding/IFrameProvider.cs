using System;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// A running decoding server as its starter hands it out (DecodingServer implements it): disposing it stops the
	/// server and lets go of its clients and channels.
	/// </summary>
	internal interface IFrameProvider : IDisposable
	{
	}
}
