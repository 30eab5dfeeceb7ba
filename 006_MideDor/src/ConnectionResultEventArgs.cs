using System;

//////////////////////////////////////////////////
/// <summary>
/// Аргументы события результата подключения.
/// </summary>
internal class ConnectionResultEventArgs : EventArgs
{
    /// <summary>
    /// Признак успешного подключения.
    /// </summary>
    public readonly bool Succeeded;

    public ConnectionResultEventArgs(int result)
    {
        Succeeded = result == 1;
    }
} // class ConnectionResultEventArgs
