// The PTZ request's delayed stop (PtzRequestProcessor: a stop run a while after the last start unless a later start
// cancels it) is 065's DelayedAction: the same constructor (a name for the log, the action) and Start(ms); its Cancel is
// DelayedAction's Stop.
global using DelayedStopTask = DelayedAction;

internal static class DelayedStopTaskExtensions
{
	public static void Cancel(this DelayedAction task)
	{
		task.Stop();
	}
}
