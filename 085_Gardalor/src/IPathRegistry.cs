/// <summary>
/// Registers and unregisters paths given as strings.
/// </summary>
internal interface IPathRegistry
{
	void RegisterPath(string path);

	void UnregisterPath(string path);
}
