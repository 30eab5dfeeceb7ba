using System;
using System.Net.Sockets;

/// <summary>
/// Исключение, генерируемое сетевыми операциями
/// </summary>
public class ClientException : Exception
{
    public ClientException(string message) : base(message) { }
    public ClientException(string message, Exception e) : base(message, e) { }
}
