/*
 * Runs a synchronization between one external system and a module session, records its status
 * through a status writer, and retries on connection failures. StartSyncLoopAsync repeatedly calls
 * RunSyncCycleAsync, which opens a session and a provider and then runs four synchronizer stages
 * in a fixed order. The stages raise per-item events, and these events clear or remove the stored
 * status for the same external system id. Dispose only detaches those event handlers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ExternalSystemSync;
using ExternalSystemDataSync.Common;
using ExternalSystemDataSync.SyncStatus;
using Newtonsoft.Json;

internal class ExternalSystemSyncWorker : IDisposable
{
    /// <summary>
    /// The loop runs while attempt &lt;= MaxAttempts, so up to 11 cycles can run (attempts 0
    /// through 10).
    /// </summary>
    private const int MaxAttempts = 10;

    /// <summary>
    /// Applied only after a connection failure, before the next attempt.
    /// </summary>
    private const int RetryDelayMilliseconds = 2000;

    private bool _disposed;

    private readonly IMcLogger _logger;
    private readonly IModuleSessionOpener _sessionOpener;
    private readonly IExternalFaceProviderFactory _providerFactory;
    private readonly ISyncStatusWriter _statusWriter;

    private readonly System.Guid _externalSystemId;
    private readonly string _connectionSettings;

    /// <summary>
    /// All four stages get the same batch size and logger. They share one session and one provider
    /// within a cycle.
    /// </summary>
    private readonly GroupSynchronizer _groupSynchronizer;
    private readonly ExternalGroupSync _externalGroupSync;
    private readonly PersonSynchronizer _personSynchronizer;
    private readonly ExternalPersonSync _externalPersonSync;

    public ExternalSystemSyncWorker(IMcLogger logger,
        IModuleSessionOpener sessionOpener,
        IExternalFaceProviderFactory providerFactory,
        ISyncStatusWriter statusWriter,
        int batchSize,
        System.Guid externalSystemId,
        string connectionSettings)
    {
        _logger = logger;
        _sessionOpener = sessionOpener;
        _providerFactory = providerFactory;
        _statusWriter = statusWriter;
        _externalSystemId = externalSystemId;
        _connectionSettings = connectionSettings;
        _statusWriter.SetSynchronizationStatus(_externalSystemId,
            SynchronizationStatus.Unknown);

        // Unchanged, changed, synced and deleted events clear the status. Skipped events remove it
        // entirely.
        _groupSynchronizer = new GroupSynchronizer(batchSize, logger);
        _groupSynchronizer.GroupUnchanged += ClearStatus;
        _groupSynchronizer.GroupChanged += ClearStatus;
        _groupSynchronizer.GroupSkipped += RemoveStatus;

        _externalGroupSync = new ExternalGroupSync(batchSize, logger);
        _externalGroupSync.DeletionCompleted += ClearStatus;
        _externalGroupSync.DeletionSkipped += RemoveStatus;

        _personSynchronizer = new PersonSynchronizer(batchSize, logger);
        _personSynchronizer.PersonSynced += ClearStatus;
        _personSynchronizer.PersonSkipped += RemoveStatus;

        _externalPersonSync = new ExternalPersonSync(batchSize, logger);
        _externalPersonSync.PersonDeleted += ClearStatus;
        _externalPersonSync.PersonSkipped += RemoveStatus;
    }

    public async Task StartSyncLoopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInfo("Begin new synchronization.");
        _statusWriter.SetSynchronizationStatus(_externalSystemId, SynchronizationStatus.Unknown);

        // Example: if every attempt throws ExternalSystemConnectionException, there are 11 cycles
        // and 11 delays, and the status is left at ErrorConnectingToExternalSystem.
        for (var attempt = 0; attempt <= MaxAttempts; attempt++)
        {
            try
            {
                await RunSyncCycleAsync(cancellationToken);
                break;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (FileSystemSyncException ex)
            {
                _logger.LogInfo(string.Format("{0} {1}. ", "No connection", SynchronizationStatus.ErrorConnectingToModule) +
                                  string.Format("{0} Message: {1}", Environment.NewLine, ex.Message));
                _statusWriter.SetSynchronizationStatus(_externalSystemId, SynchronizationStatus.ErrorConnectingToModule);
            }
            catch (ExternalSystemConnectionException ex)
            {
                _logger.LogInfo(string.Format("{0} {1}.", "No connection", SynchronizationStatus.ErrorConnectingToExternalSystem) +
                                  string.Format("{0} Message: {1}", Environment.NewLine, ex.Message));
                _statusWriter.SetSynchronizationStatus(_externalSystemId, SynchronizationStatus.ErrorConnectingToExternalSystem);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex,
                                          $"An error occured during sync cycle.\nMessage: {ex.Message}");
                _statusWriter.SetSynchronizationStatus(_externalSystemId,
                    SynchronizationStatus.CompletedWithErrors);
                break;
            }

            // Reached only after the two connection exceptions. If the token is cancelled during
            // the wait, Task.Delay throws and the loop ends.
            await Task.Delay(RetryDelayMilliseconds, cancellationToken);
        }
    }

    private async Task RunSyncCycleAsync(CancellationToken cancellationToken)
    {
        // Both the session and the provider are created anew for each cycle and disposed when it
        // ends or throws. A failure while opening either one reaches the retry handlers in
        // StartSyncLoopAsync.
        using (var session = await _sessionOpener.OpenSessionAsync())
        using (var provider = await _providerFactory.CreateConnectionAsync(_connectionSettings,
            _externalSystemId))
        {
            // InProgress is set only once both connections are open, so a connection failure never
            // leaves this status behind.
            _statusWriter.SetSynchronizationStatus(_externalSystemId, SynchronizationStatus.InProgress);

            // The stages run strictly one after another. An exception in any stage skips the
            // remaining stages and the SuccessfullyCompleted status.
            await _groupSynchronizer.SynchronizeAsync(provider, session, cancellationToken);
            await _externalGroupSync.SyncGroupsAsync(provider, session, cancellationToken);
            await _personSynchronizer.ProcessFacesAsync(provider, session, cancellationToken);
            await _externalPersonSync.SyncPersonsAsync(provider, session, cancellationToken);

            _logger.LogInfo("Synchronization finished.");
            _statusWriter.SetSynchronizationStatus(_externalSystemId, SynchronizationStatus.SuccessfullyCompleted);
        }
    }

    public void Dispose()
    {
        // The flag makes a second call return early, so handlers are not detached twice.
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        _groupSynchronizer.GroupUnchanged -= ClearStatus;
        _groupSynchronizer.GroupChanged -= ClearStatus;
        _groupSynchronizer.GroupSkipped -= RemoveStatus;
        _externalGroupSync.DeletionCompleted -= ClearStatus;
        _externalGroupSync.DeletionSkipped -= RemoveStatus;
        _personSynchronizer.PersonSynced -= ClearStatus;
        _personSynchronizer.PersonSkipped -= RemoveStatus;
        _externalPersonSync.PersonDeleted -= ClearStatus;
        _externalPersonSync.PersonSkipped -= RemoveStatus;
    }

    /// <summary>
    /// Handler for the skipped events. It removes the stored status for this external system.
    /// </summary>
    private void RemoveStatus()
    {
        _statusWriter.RemoveSynchronizationStatus(_externalSystemId);
    }

    /// <summary>
    /// Handler for completed-item events. It clears the stored status for this external system
    /// rather than removing it.
    /// </summary>
    private void ClearStatus()
    {
        _statusWriter.ClearSynchronizationStatus(_externalSystemId);
    }
}
