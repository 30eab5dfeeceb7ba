/// <summary>
/// Operations a worker drives on a receiver: connection checks, open, streaming, reset and close.
/// </summary>
public interface IReceiverControl
{
    bool IsStopped
    {
        get; 
    }

    bool IsConnected();

    void ResetState();

    void StartStreaming();

    void SetTimeout(int timeout);

    void SignalEndOfArchive();

    void OpenConnection();

    void CloseConnection();
}
