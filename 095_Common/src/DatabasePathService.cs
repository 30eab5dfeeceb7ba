/// <summary>
/// Always reports no database path, with an empty validation error.
/// </summary>
public class DatabasePathService : Gardalor.IService, IPathProvider
{
    public bool TryGetDatabasePath(out string validationError)
    {
        validationError = string.Empty;
        return false;
    }
}
