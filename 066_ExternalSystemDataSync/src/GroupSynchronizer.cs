/*
 * Pages through the groups of an external face provider and mirrors each one into the module
 * session by creating, updating or leaving it as it is, raising events for the outcomes.
 * SynchronizeAsync reads the total count once, then fetches pages of _groupsBufferSize groups from
 * a running offset and passes each page to ProcessGroups. ProcessGroups looks each group up again
 * by external ID, builds a fresh item and compares it with the stored one. File-system and
 * connection sync errors stop the whole run, while group and external-system errors skip only that
 * group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ExternalSystemSync;
using ExternalSystemDataSync.Common;

internal class GroupSynchronizer
{
  private readonly IMcLogger _logger;
  /// <summary>
  /// Page size passed to GetGroupsAsync as the count for each request.
  /// </summary>
  private readonly int _groupsBufferSize;

  public event Action GroupUnchanged;
  public event Action GroupSkipped;
  public event Action GroupChanged;

  public GroupSynchronizer(int groupsBufferSize, IMcLogger logger)
  {
    _groupsBufferSize = groupsBufferSize;
    _logger = logger;
  }


  /// <summary>
  /// Синхронизировать группы лиц.
  /// </summary>
  /// <param name="externalFaceProvider">Провайдер.</param>
  /// <param name="faceDB">Сессия модуля.</param>
  /// <param name="cancellationToken">Задача отменена.</param>
  /// <returns>Задача сисхронизации.</returns>
  public async Task SynchronizeAsync(IExternalFaceProvider externalFaceProvider, IModuleSession faceDB, CancellationToken cancellationToken)
  {
    // The total is read only once, and the loop stops when the offset reaches it.
    int externalGroupsCount = await externalFaceProvider.GetGroupsCountAsync();
    int offset = 0;
    while (offset < externalGroupsCount)
    {
      cancellationToken.ThrowIfCancellationRequested();

      IEnumerable<ExternalGroupDescription> externalGroups = await externalFaceProvider.GetGroupsAsync(offset, _groupsBufferSize);
      List<ExternalGroupDescription> groups = externalGroups.ToList();

      // An empty page ends the loop, so a count larger than what the provider actually returns
      // cannot loop forever.
      if (!groups.Any())
        break;

      await ProcessGroups(groups, externalFaceProvider, faceDB, cancellationToken);
      // The offset advances by the real page length, so a short page skips nothing: with a buffer
      // of 100 and a count of 250, the offsets are 0, 100 and 200.
      offset += groups.Count;
    }
  }

  /// <summary>
  /// Обработать группы из bufferGroup. 
  /// </summary>
  /// <param name="groups">Список групп.</param>
  /// <param name="externalFaceProvider">Провайдер.</param>
  /// <param name="faceDB">Сессия модуля.</param>
  /// <param name="cancellationToken">Задача отменена.</param>
  /// <returns>Синхронизации групп.</returns>
  private async Task ProcessGroups(
      List<ExternalGroupDescription> groups,
      IExternalFaceProvider externalFaceProvider,
      IModuleSession faceDB,
      CancellationToken cancellationToken)
  {
    foreach (var externalGroup in groups)
    {
      cancellationToken.ThrowIfCancellationRequested();

      string groupInfo = $"{externalGroup.Name}";

      try
      {
        // A single timestamp per group, used on both the add and the update path.
        DateTime now = DateTime.UtcNow;

        // A null result is only logged and does not raise GroupSkipped; fields for updates come
        // from this result, not from the page entry.
        var externalGroupsCheck = await externalFaceProvider.FindGroupByIdAsync(externalGroup.ExternalId); 
        if(externalGroupsCheck == null)
        {
          _logger.LogInfo($"Skip group ({groupInfo}) with external ID={externalGroup.ExternalId}");
          continue;
        }
        
        var faceGroup = await faceDB.FindExpertFaceByNameAsync(externalGroupsCheck.ExternalId);

        if (faceGroup == null)
        {
          // A new item takes its name and intercept from the page entry, but its system ID and
          // color from the re-fetched group.
          var newFaceGroup = new ColoredExternalItem(Guid.NewGuid(),
             externalGroup.ExternalId,
                 externalGroup.Name,
                 externalGroup.Intercept,
                 externalGroupsCheck.ExternalSystemId,
                 now, externalGroupsCheck.Color);
          await faceDB.AddExpertFaceAsync(newFaceGroup);
        }
        else
        {
          var updFaceGroup = new ColoredExternalItem(
             faceGroup.Id,
             externalGroupsCheck.ExternalId,
             externalGroupsCheck.Name,
             externalGroupsCheck.Intercept,
             externalGroupsCheck.ExternalSystemId,
                 now, externalGroupsCheck.Color);
          // An equal item raises GroupUnchanged and skips both the write and GroupChanged.
          if (updFaceGroup.Equals(faceGroup))
          {
            OnGroupUnchanged();
            continue;
          }
          await faceDB.UpdateExpertFaceAsync(updFaceGroup);
        }

        // Reached after both an add and an update.
        OnGroupChanged();
      }
      catch(SynchronizationException ex)
      {
              // Rethrown, so the remaining groups and pages are not processed.
              if(ex is FileSystemSyncException || ex is ExternalSystemConnectionException)
                  throw ;

              // Only these two types are logged and raise GroupSkipped; other
              // SynchronizationException types end here with no log or event.
              if( ex is GroupSyncException || ex is ExternalSystemException)
              {
                          _logger.LogInfo($"Skip group ({groupInfo}) with external ID={externalGroup.ExternalId}. " +
                              $"{Environment.NewLine} {ex.Message}");
                          OnGroupSkipped();
              }
      }
    }
  }

  private void OnGroupUnchanged()
  {
    GroupUnchanged?.Invoke();
  }

  private void OnGroupSkipped()
  {
    GroupSkipped?.Invoke();
  }

  private void OnGroupChanged()
  {
    GroupChanged?.Invoke();
  }
}
