using System;
using System.Diagnostics;
using System.Threading;
using Gardalor;
using Gardalor.Util;

/// <summary>
/// Represents the replication class.
/// </summary>
public sealed class ReplicationEngine : IReplicationFrameProcessor
{
    /// <summary>
    /// The interval for waiting between replication actions.
    /// </summary>
    private const int ReplicationInterval = 60000;

    /// <summary>
    /// The time to wait for the replication thread to stop, in milliseconds.
    /// </summary>
    private const int JoinTime = 1000;

    /// <summary>
    /// Represents the event handler for the "Replication Completed" event.
    /// </summary>
    private event Action replicationCompleted;

    /// <summary>
    /// Represents the event handler for the ReplicationFailed event.
    /// </summary>
    private event Action replicationFailed;

    /// <summary>
    /// Represents a thread wrapper object.
    /// </summary>
    private ThreadWrapper _replicationThread;

    /// <summary>
    /// Represents the main storage provider.
    /// </summary>
    private readonly IStorageProvider storageProvider;

    /// <summary>
    /// Represents the first session.
    /// </summary>
    private readonly ISession primarySession;

    /// <summary>
    /// Represents the second session.
    /// </summary>
    private readonly ISession secondarySession;

    /// <summary>
    /// Represents an instance of the IMcLogger interface.
    /// </summary>
    private readonly IMcLogger logger;

    /// <summary>
    /// Represents the task identifier.
    /// </summary>
    private readonly Guid taskId;

    /// <summary>
    /// Represents a manual reset event for synchronization.
    /// </summary>
    private readonly ManualResetEvent replicationSignal = new ManualResetEvent(true);

    /// <summary>
    /// Initializes a new instance of the ReplicationEngine class.
    /// </summary>
    /// <param name="mainRepository">The IStorageProvider instance that represents the main repository.</param>
    /// <param name="connData1">The ISession instance that represents the first connection data.</param>
    /// <param name="connData2">The ISession instance that represents the second connection data.</param>
    /// <param name="logger">The IMcLogger instance that represents the logger.</param>
    /// <param name="taskId">The Guid that represents the task ID.</param>
    public ReplicationEngine(
        IStorageProvider mainRepository,
        ISession connData1,
        ISession connData2,
        IMcLogger logger,
        Guid taskId)
    {
        this.storageProvider = mainRepository;
        this.primarySession = connData1;
        this.secondarySession = connData2;
        this.logger = logger;
        this.taskId = taskId;
    }

    /// <summary>
    /// Represents an event that is triggered when the replication process is successful.
    /// </summary>
    public event Action ReplicationCompleted
    {
        add => replicationCompleted += value;
        remove => replicationCompleted -= value;
    }

    /// <summary>
    /// Represents an event that is triggered when the replication fails.
    /// </summary>
    public event Action ReplicationFailed
    {
        add => replicationFailed += value;
        remove => replicationFailed -= value;
    }

    /// <summary>
    /// Starts the replication process.
    /// </summary>
    public void Prepare()
    {
        try
        {
            var threadName = string.Format($"Plugin Replication ({this.taskId:D})");

            // Calling Prepare again stops any running thread before a new one replaces it.
            _replicationThread?.InterruptAndStop();

            _replicationThread = ThreadWrapper.Run(ReplicationWorkFunc, threadName);
        }
        catch (Exception e)
        {
            this.logger.LogException(e,
                "Critical error while start replication {F98D53E6-B918-4FDB-A12E-1E745A8B9A98}");
        }
    }

    /// <summary>
    /// Perform a forced replication of all entities in the replication engine.
    /// </summary>
    public void Process()
    {
        this.logger.LogInfo("=== Start Force Replication ===");
        // Setting the event only wakes the waiting thread; if a cycle is already running, the next
        // one starts as soon as it finishes.
        this.replicationSignal.Set();
    }

    /// <summary>
    /// Stops the replication process.
    /// </summary>
    public void Finish()
    {
        try
        {
            logger.LogInfo("=== Stop Replication Engine ===");

            // Calling Finish before Prepare, or twice, leaves the field null; the resulting
            // exception is caught and logged below.
            _replicationThread.InterruptAndStop();
            replicationSignal.Set();
            // The thread is given at most 1000 ms to exit; a cycle still inside Synchronize may
            // keep running after the reference is cleared.
            _replicationThread.TryJoin(JoinTime);
            _replicationThread = null;
        }
        catch (Exception e)
        {
            this.logger.LogException(e,
                "Error while stop  replication. {B34836F3-223D-4803-8CA5-5B419CA4E9BB}");
        }
    }

    /// <summary>
    /// Represents the replication work function.
    /// </summary>
    private void ReplicationWorkFunc(ThreadArgs threadArgs)
    {
        try
        {
            logger.LogInfo("=== Start Replication Engine ===");

            var token = threadArgs.CancellationToken;

            while (!token.IsCancellationRequested)
            {
                // The event starts signalled, so the first pass runs at once; after that the
                // thread waits up to 60000 ms (one minute) or until Process sets the signal.
                this.replicationSignal.WaitOne(ReplicationInterval);

                // Finish sets the signal after requesting interruption, so this check stops the
                // loop instead of starting another cycle.
                if (token.IsCancellationRequested)
                    break;

                // Reset comes after the wait returns, so a Process call made while a cycle is
                // running sets the signal again and triggers one more cycle right after it.
                this.replicationSignal.Reset();

                var stopWatch = Stopwatch.StartNew();

                this.logger.LogInfo("=== Start Replication Loop ===");

                // Each cycle disposes its ConnectionPair, which disposes the same two sessions
                // held by this engine; later cycles reuse those disposed sessions.
                using (var action = new ReplicationCycle(storageProvider,
                           primarySession, secondarySession,
                           logger))
                {
                    if (!action.RunReplication(token))
                    {
                        OnReplicationFail();
                        // continue skips the end-of-loop timing log for failed cycles.
                        continue;
                    }

                    OnSuccessReplication();
                }

                this.logger.LogInfo("=== End Replication Loop. Time spent (Sec): " +
                                    $"{stopWatch.Elapsed.TotalSeconds} ===");
            }
        }
        catch (Exception e)
        {
            // Any exception escaping a cycle ends the loop for good; nothing restarts the thread
            // until Prepare is called again.
            logger.LogException(e,
                "Error in main engine loop. Stop Replicating. {DC74F9FB-8AC5-45D5-8896-8FB77ADA1E2B}");
        }
    }

    /// <summary>
    /// Handles the successful replication event.
    /// </summary>
    private void OnSuccessReplication()
    {
        logger.LogInfo("=== Replication Completed ===");
        
        // Handlers run on the replication thread, and an exception from one ends the engine loop.
        replicationCompleted?.Invoke();
    }

    /// <summary>
    /// Handles the replication failure event.
    /// </summary>
    private void OnReplicationFail()
    {
        logger.LogInfo("=== Replication Failed ===");
        
        replicationFailed?.Invoke();
    }
}
