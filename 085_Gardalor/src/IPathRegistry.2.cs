/// <summary>
/// Declares adding string paths to a registry and removing them again.
/// </summary>
internal interface IPathRegistry
{
	void AddPath(string path);

	void RemovePath(string path);
}
