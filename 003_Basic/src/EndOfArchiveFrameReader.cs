using System.Threading;
using Basic.Exceptions;

/// <summary>
/// Получатель кадров, завершающий работу по достижении конца архива
/// </summary>
public class EndOfArchiveFrameReader : StreamFrameReceiver
{
    /// <summary>
    /// Метод запуска и подключения к получению, прерываемый концом архива
    /// </summary>
    public override void ReceiveFrames(
        CancellationToken cancellationToken, out bool isStreamStoppedEarlier)
    {
        // Unlike the base version, only the end of the archive is caught here. Any other exception
        // leaves this method and RunWorker.
        isStreamStoppedEarlier = false;
        try
        {
            ConnectAndReceive(cancellationToken);
        }
        catch (EndOfArchiveException)
        {
            // Setting the flag makes RunWorker return instead of reconnecting to a finished
            // archive.
            OnEndOfArchive(out isStreamStoppedEarlier);
        }
        finally
        {
            AfterDisconnectedAction();
        }
    }

    /// <summary>
    /// Метод, вызываемый при достижении конца архива
    /// </summary>
    protected virtual void OnEndOfArchive(out bool isStreamStoppedEarlier)
    {
        // Overrides must assign the out flag; true stops RunWorker.
        frameSource.Reset();
        isStreamStoppedEarlier = true;
    }
}
