/*
 * Lets one thread wait until another signals that a channel request is done: WaitForSignal blocks
 * for up to 15 seconds, and WaitSucceeded records whether Signal came in time. The event is never
 * reset, so a Signal sent before the wait makes it return at once, as does any later wait. Channel
 * can also be set after construction.
 */
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.MultiChanneling;

internal class ChannelRequestWaiter
{
	public ChannelRequestType RequestType
	{
		get
		{
			return this._requestType;
		}
		private set
		{
			this._requestType = value;
		}
	}

	public bool WaitSucceeded
	{
		get
		{
			return this._waitSucceeded;
		}
		private set
		{
			this._waitSucceeded = value;
		}
	}

	public ChannelConfig Channel
	{
		get
		{
			return this._channel;
		}
		set
		{
			this._channel = value;
		}
	}

	public ChannelRequestWaiter(ChannelRequestType requestType, ChannelConfig channel = null)
	{
		this.RequestType = requestType;
		this.Channel = channel;
	}

	public void WaitForSignal()
	{
		this.WaitSucceeded = this._signal.WaitOne(15000);
	}

	public void Signal()
	{
		this._signal.Set();
	}

	private readonly ManualResetEvent _signal = new ManualResetEvent(false);

	private ChannelRequestType _requestType;

	private bool _waitSucceeded;

	private ChannelConfig _channel;
}
