/// <summary>
/// Source operations FrameStreamClient drives: data check, connect, start reading, pause, flush,
/// close and end-of-archive signal.
/// </summary>
public interface IFrameSource
{
	bool IsClosed { get; }
	bool IsDataAvailable();

	void Flush();
	void StartReading();
	void Pause(int delay);
	void SignalEndOfArchive();
	void Connect();
	void Close();
}
