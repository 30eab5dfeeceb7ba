/// <summary>
/// Declares a disposable sink that writes frame records one call at a time.
/// </summary>
internal interface IFrameWriter : System.IDisposable
{
	void WriteFrame(FrameRecord frame);
}
