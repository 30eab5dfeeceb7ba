/// <summary>
/// Declares a single parameterless Refresh operation for implementing types.
/// </summary>
internal interface IRefreshable
{
	void Refresh();
}
