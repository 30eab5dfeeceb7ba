/// <summary>
/// Contract returning a frame index, with or without an integer argument.
/// </summary>
interface IFrameIndexProvider
{
	FrameIndex GetFrameIndex();
	FrameIndex GetFrameIndex(int index);
}
