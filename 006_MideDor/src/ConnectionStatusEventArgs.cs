using System;

//////////////////////////////////////////////////
/// <summary>
/// Аргументы события изменения состояния подключения.
/// </summary>
internal class ConnectionStatusEventArgs : EventArgs
{
    /// <summary>
    /// Состояние подключения.
    /// </summary>
    public readonly int Status;

    public ConnectionStatusEventArgs(int status)
    {
        Status = status;
    }
} // class ConnectionStatusEventArgs
