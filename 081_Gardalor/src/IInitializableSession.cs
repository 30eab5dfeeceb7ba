/*
 * Declares a disposable session that can be initialized and reset.
 */
using System;

internal interface IInitializableSession : IDisposable
{
    void Initialize();

    void Reset();
}
