namespace Gardalor.RealTimeFrameProviding
{
	using global::System;

	/// <summary>
	/// A span of milliseconds counted from the construction or the last Restart (Environment.TickCount); the
	/// multicast connection paces its keep-alives and receive waits with it, the switching provider its checks.
	/// </summary>
	public class OperationTimeout
	{
		private readonly int _timeoutMs;

		private int _startTick;

		public OperationTimeout(int timeoutMs)
		{
			_timeoutMs = timeoutMs;
			_startTick = Environment.TickCount;
		}

		/// <summary>True once the span has passed since the start (TimeoutHelper: a wrapped tick count counts too).</summary>
		public bool IsExpired()
		{
			return TimeoutHelper.IsTimeout(_startTick, _timeoutMs);
		}

		public void Restart()
		{
			_startTick = Environment.TickCount;
		}
	}
}
