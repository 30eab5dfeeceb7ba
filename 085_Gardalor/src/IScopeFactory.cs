/*
 * A disposable source of disposable time-range scopes, each begun with an int level and a double
 * value.
 */
using System;

internal interface IScopeFactory : IDisposable
{
    IScopedTimeRange BeginScope(int level, double value);
}
