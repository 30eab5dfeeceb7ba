/// <summary>
/// Operations a frame reader drives: readiness, connecting, receiving, buffering and marking the
/// end of an archive.
/// </summary>
public interface IFrameSource
{
    bool IsEndOfStream { get; }

    bool IsReady();

    void ClearBuffer();

    void StartReceiving();

    void WaitFor(int timeoutMs);

    void MarkEndOfArchive();

    void Connect();

    void StopReceiving();
}
