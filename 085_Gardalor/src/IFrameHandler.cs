internal interface IFrameHandler
{
	void HandleFrame(ArchiveFrame frame);
}
