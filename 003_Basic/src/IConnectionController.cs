/// <summary>
/// Contract to connect, disconnect, and read or set a ConnectionState.
/// </summary>
public interface IConnectionController
{
    void Connect();
    void Disconnect();
    ConnectionState State { get; set; }
}
