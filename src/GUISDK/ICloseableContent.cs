using System;

namespace GUISDK
{
    /// <summary>
    /// A window's content that holds what must be let go when the window closes (the car catalogue's window disposes
    /// its content through it).
    /// </summary>
    public interface ICloseableContent : IDisposable
    {
    }
}
