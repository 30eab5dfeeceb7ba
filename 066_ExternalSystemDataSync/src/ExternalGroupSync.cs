using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ExternalSystemSync;
using ExternalSystemDataSync.Common;

/// <summary>
/// Deletes the face module's groups of the synchronization whose group the external system no longer has, as
/// ExternalPersonSync does with the persons: groups without an external key stay; a connection or file-system failure
/// ends the pass, an external system's error skips the group.
/// </summary>
internal class ExternalGroupSync
{
    private readonly int _batchSize;
    private readonly IMcLogger _logger;

    public ExternalGroupSync(int batchSize, IMcLogger logger)
    {
        _batchSize = batchSize;
        _logger = logger;
    }

    public event Action DeletionCompleted;

    public event Action DeletionSkipped;

    public async Task SyncGroupsAsync(IExternalFaceProvider externalFaceProvider, IModuleSession session, CancellationToken cancellationToken)
    {
        int total = await session.CountExpertFacesAsync();
        for (int processed = 0; processed < total;)
        {
            cancellationToken.ThrowIfCancellationRequested();
            List<ExternalItem> groups = (await session.GetExpertFacesPageAsync(processed, _batchSize)).ToList();
            if (groups.Count == 0)
                break;
            await RemoveGroupsAsync(groups, externalFaceProvider, session, cancellationToken);
            processed += groups.Count;
        }
    }

    private async Task RemoveGroupsAsync(IEnumerable<ExternalItem> groups, IExternalFaceProvider externalFaceProvider, IModuleSession session, CancellationToken cancellationToken)
    {
        foreach (ExternalItem group in groups)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                if (!group.HasExternalKey())
                    continue;
                if (await externalFaceProvider.FindGroupByIdAsync(group.ExternalKey) != null)
                    continue;
                await session.DeleteExpertFaceAsync(group.Id);
                DeletionCompleted?.Invoke();
            }
            catch (SynchronizationException ex)
            {
                if (ex is FileSystemSyncException || ex is ExternalSystemConnectionException)
                    throw;
                if (ex is GroupSyncException || ex is ExternalSystemException)
                {
                    _logger.LogInfo($"Skip delete group ({group.Name}) with external ID={group.ExternalKey}.{Environment.NewLine} {ex.Message}");
                    DeletionSkipped?.Invoke();
                }
            }
        }
    }
}
