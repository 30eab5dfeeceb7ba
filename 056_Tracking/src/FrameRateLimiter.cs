/*
 * Throttles frame processing. Each frame advances a counter, and ShouldProcess passes frames whose
 * count divides evenly by the measured fps over the target fps, with the divisor kept at 1 or
 * more.
 */
using Gardalor.Util;
using System;

internal class TrackerFrameRateLimiter
{
	private int _optimalFps;

	private DateTimeFlowStatistics _statistic;

	private int _frameCounter = -1;

	internal TrackerFrameRateLimiter(DateTimeFlowStatistics stat, int optFps)
	{
		this._statistic = stat;
		this._optimalFps = optFps;
	}

	internal void AdvanceFrame()
	{
		if (this._frameCounter == 2147483647)
			this._frameCounter = -1;
		this._frameCounter++;
	}

	internal bool ShouldProcess()
	{
		int div = 1;
		if (this._statistic != null)
		{
			double fps = this._statistic.Fps;
			double div2 = (double)fps / (double)this._optimalFps;
			// For 25 fps against a target of 10 the divisor is 2, so every second frame passes;
			// below 10 fps every frame passes.
			div = (int)Math.Truncate(div2);
			if (div == 0)
				div = 1;
		}
		bool result = this._frameCounter % div == 0;
		return result;
	}
}
