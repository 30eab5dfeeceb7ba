/*
 * Combines IService with IDisposable and adds a parameterless Execute method that returns nothing.
 */
using System;
using Gardalor;

public interface IDisposableService : IService, IDisposable
{
    void Execute();
}
