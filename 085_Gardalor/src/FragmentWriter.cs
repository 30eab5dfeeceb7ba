/*
 * Declares contracts for disposable timed scopes created with an id and duration and given an
 * optional cutoff, and for compacting and shrinking a database.
 */
using System;

internal interface ITimedScopeFactory : IDisposable
{
	ITimedScope CreateScope(Int32 id, Double duration);
}
internal interface ITimedScope : IDisposable
{
	void SetCutoff(Nullable<DateTime> cutoff);
}
internal interface IDatabaseShrinker : IDisposable
{
	ShrinkResult Compact(ShrinkRequest request);
	Boolean HasPendingWork();
	void ShrinkFile(out Int64 shrinkedBytes);
}
