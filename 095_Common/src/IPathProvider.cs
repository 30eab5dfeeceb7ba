/// <summary>
/// Finds the path of the server's database, or says why it has none.
/// </summary>
public interface IPathProvider
{
	bool TryGetDatabasePath(out string validationError);
}
