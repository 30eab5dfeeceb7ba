/// <summary>
/// Receives an archive event together with the SynchronizerRegistry passed with it.
/// </summary>
internal interface IArchiveEventHandler
{
	void OnArchiveEvent(SynchronizerRegistry registry);
}
