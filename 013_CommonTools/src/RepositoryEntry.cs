/// <summary>
/// Represents a repository entry with a name and an order.
/// </summary>
public class RepositoryEntry
{
    /// <summary>
    /// Stores the path used for replication operations.
    /// </summary>
    private readonly string name;

    /// <summary>
    /// Represents the order index.
    /// </summary>
    private readonly int order;

    /// <summary>
    /// Initializes a new instance of the RepositoryEntry class.
    /// </summary>
    public RepositoryEntry(string path, int order)
    {
        // Name holds the path given here; ReplicationCycle passes it on as the repository path.
        name = path;
        // Order sets the replication sequence; lower values are replicated first.
        this.order = order;
    }

    /// <summary>
    /// Represents the path.
    /// </summary>
    public string Name => name;

    /// <summary>
    /// Gets the order value.
    /// </summary>
    public int Order => order;
}
