// The drivers' name (46 out files of 006) for 003's TimeoutHelper, whose TryExpire(ref tick stamp, period, first call
// passes) they call as IntervalTimer.HasTimedOut.
global using IntervalTimer = TimeoutHelper;
