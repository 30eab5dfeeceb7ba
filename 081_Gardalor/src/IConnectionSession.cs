/*
 * Disposable service contract that adds an explicit Shutdown call alongside Dispose.
 */
using System;

public interface IConnectionSession : Gardalor.IService, IDisposable
{
    void Shutdown();
}
