/*
 * Declares a disposable provider that opens sync scopes from a wait time and a timeout.
 */
using System;

internal interface ISyncScopeProvider : IDisposable
{
	ISyncScope OpenScope(int waitMs, double timeoutMs);
}
