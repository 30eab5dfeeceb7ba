using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Gardalor;

/// <summary>
/// Represents an action for replicating data between a main repository and two dedicated repositories.
/// </summary>
internal class ReplicationCycle : IDisposable
{
    /// <summary>
    /// Logger object used for logging messages and exceptions.
    /// </summary>
    private readonly IMcLogger logger;

    /// <summary>
    /// Represents the main repository for replication actions.
    /// </summary>
    private readonly IStorageProvider storageProvider;

    /// <summary>
    /// Represents a pair of database connections.
    /// </summary>
    private readonly ConnectionPair connections;

    /// <summary>
    /// Represents a boolean flag indicating whether the object has been disposed or not.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Initializes a new instance of the ReplicationCycle class.
    /// </summary>
    /// <param name="mainRepository">The main repository object.</param>
    /// <param name="connData1">The connection data for the first replication repository.</param>
    /// <param name="connData2">The connection data for the second replication repository.</param>
    /// <param name="logger">The logger object.</param>
    public ReplicationCycle(IStorageProvider mainRepository,
        ISession connData1,
        ISession connData2,
        IMcLogger logger)
    {
        this.storageProvider = mainRepository;
        this.logger = logger;
        this.connections = new ConnectionPair(connData1, connData2);
    }

    /// <summary>
    /// Releases the connections used by the replication action.
    /// </summary>
    public void Dispose()
    {
        // Dispose may be called more than once; only the first call closes and disposes the
        // sessions.
        if (this.disposed)
            return;

        this.disposed = true;

        // This disposes the ISession objects handed in by the caller, so those sessions cannot be
        // reused after the cycle ends.
        this.connections.Dispose();
    }

    /// <summary>
    /// Executes the replication action.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token to check if the action should be canceled.</param>
    /// <returns>True if the replication action is successful, false otherwise.</returns>
    public bool RunReplication(CancellationToken cancellationToken)
    {
        // Entries run in ascending Order, so an entry with a lower value is replicated before any
        // with a higher one; OrderBy is stable, so entries with equal Order keep the order
        // GetEntries returned them in.
        var repositories = storageProvider.GetEntries()
            .OrderBy(repositoryOrder => repositoryOrder.Order);

        bool hasErrors = false;

        foreach (var repository in repositories)
        {
            // Cancellation is only checked between repositories, so a repository already started
            // runs until Synchronize returns.
            if (cancellationToken.IsCancellationRequested)
            {
                hasErrors = true;
                break;
            }

            logger.LogInfo($"[{repository.Name}]: --- Start replication ---");

            var stopWatch = Stopwatch.StartNew();

            string repositoryPath = repository.Name;

            // A new replicator is built per repository, but every one shares the same
            // ConnectionPair, so connections opened for one repository stay open for the next.
            var replicationProcessor = new RepositoryReplicator(
                repositoryPath,
                storageProvider,
                connections,
                logger);

            if (!replicationProcessor.Synchronize(cancellationToken))
            {
                logger.LogError(
                    $"[{repositoryPath}]: --- Error while replicating. Time spent (Sec): " +
                    $"{stopWatch.Elapsed.TotalSeconds} ---");
                // The first failing repository ends the whole cycle; later repositories are not
                // attempted until the next cycle.
                hasErrors = true;
                break;
            }

            logger.LogInfo(
                $"[{repositoryPath}]: --- Success replicated. Time spent (Sec): " +
                $"{stopWatch.Elapsed.TotalSeconds} ---");
        }

        // An empty entry list yields true, so the caller reports success; a run cancelled before
        // all repositories were replicated yields false.
        return !hasErrors;
    }
}
