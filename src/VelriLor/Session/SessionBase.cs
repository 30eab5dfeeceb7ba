/*
 * Abstract base that every session implements with Run and Dispose.
 */
using System;

namespace VelriLor.Session
{
    public abstract class SessionBase : IDisposable
    {
        public abstract void Run();
        public abstract void Dispose();
    }
}
