using System.Net.Sockets;

/// <summary>
/// Расширения для класса Socket
/// </summary>
public static class SocketExtensions
{
    /// <summary>
    /// Открыт ли сокет
    /// </summary>
    public static bool IsConnected(this Socket socket)
    {
        try
        {
            return !(socket.Poll(1, SelectMode.SelectRead) && socket.Available == 0);
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
