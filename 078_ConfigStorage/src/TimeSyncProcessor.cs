/*
 * Passes the supplied Time to the server's time receiver, and refuses when Time is left at
 * default(DateTime).
 */
using System;
using Gardalor;

public class TimeSyncProcessor : ServerCommandProcessorBase
{
	public DateTime Time;

	public override bool CanExecute()
	{
		return Time != new DateTime();
	}

	public override object Execute()
	{
		ServerUtils.ReceiveTime.SetInternetTimeInterval(Time);
		return null;
	}
}
