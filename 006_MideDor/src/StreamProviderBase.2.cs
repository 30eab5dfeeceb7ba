/*
 * Opens a frame stream: the start hook builds a base URL with CameraUrlBuilder, lets each subclass
 * turn it into the stream address, and starts a FrameStreamSession that the stop hook later stops.
 */
using System.Runtime.CompilerServices;

abstract class StreamProviderBase : FrameProviderBase
{
	protected CameraUrlBuilder urlBuilder;
	protected abstract string _lPklXaXERZJ5dAtLlHkTAAGa2TL(string baseUrl);
	protected FrameStreamSession streamSession;

	protected StreamProviderBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		urlBuilder = new CameraUrlBuilder(conParams);
	}

	protected virtual string _bCNGr7hx89PiBx6EWoPtkDLK9k()
	{
		return urlBuilder._bCNGr7hx89PiBx6EWoPtkDLK9k();
	}
	protected override bool _anBVkCjzdmDdv8moTZ83tgfzUBb()
	{
		_wNbAaoYsJzk5ifVi3sqbwLADtFX(80);
		string baseUrl = _bCNGr7hx89PiBx6EWoPtkDLK9k();
		// The subclass hook turns the base URL into the address handed to the session.
		_cOLwNBM4oRtio82yRxYTGxfNaMj = _lPklXaXERZJ5dAtLlHkTAAGa2TL(baseUrl);
		streamSession = new FrameStreamSession(_F5oNkmJw1DauWY35a4f7h2JTpDA, _ADSCMKlfjAV0p9G6i2kZk2pppNcA, _cOLwNBM4oRtio82yRxYTGxfNaMj, _YSXQRmmaDr9MaXggGNegePxZMK8, null, _lPxm3U5oETaAZHfUtbb8l3P46aI());
		streamSession._Wu7gGQnbDLlKdRieCubpwNu8o9hA();
		return true;
	}
	/// <summary>
	/// streamSession is assigned only in _anBVkCjzdmDdv8moTZ83tgfzUBb, so this must run after a
	/// start.
	/// </summary>
	protected override void _cUeGnXTZmMpZtA4azIUcsYhnmpc()
	{
		streamSession._SZT78FRTqpXKn7r4d53fNse5zOo();
	}
}
