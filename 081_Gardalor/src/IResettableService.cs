/*
 * Declares a disposable service that exposes a parameterless Reset operation.
 */
using Gardalor;
using System;

public interface IResettableService : IService, IDisposable
{
    void Reset();
}
