/*
 * A disposable service that can also be stopped explicitly through Shutdown.
 */
using System;
using Gardalor;

public interface IRunnableService : IService, IDisposable
{
    void Shutdown();
}
