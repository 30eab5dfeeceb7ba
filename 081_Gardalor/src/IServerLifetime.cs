/*
 * A disposable service whose one added operation shuts the server down.
 */
using System;
using Gardalor;

public interface IServerLifetime : IService, IDisposable
{
    void Shutdown();
}
