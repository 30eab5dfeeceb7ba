/*
 * Pulls persons from an external face provider in batches and mirrors each one into the
 * recognition store as a basic face linked to its groups. ProcessFacesAsync pages through the
 * provider by offset, and ProceedToUpdatePersons fetches each person's full record with photo,
 * maps its external groups to local ids through CreateExternalGroupsIds and
 * GetGroupFromDatabaseAsync, then adds, updates or leaves the stored face. Progress is reported
 * only through the PersonSynced and PersonSkipped events, which carry no data, so subscribers can
 * only count calls. Cancellation is checked before each batch and each person.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ExternalSystemDataSync.Common;

using Gardalor;
using Gardalor.ExternalSystemSync;


internal class PersonSynchronizer
{
    private readonly IMcLogger _logger;

    /// <summary>
    /// Page size passed to GetPersonsAsync as the count for every batch request.
    /// </summary>
    private readonly int _bulkLength;

    public PersonSynchronizer(int bulkLength, IMcLogger logger)
    {
        _bulkLength = bulkLength;
        _logger = logger;
    }

    /// <summary>
    /// Raised once per person that was added, updated or found already identical in the store.
    /// </summary>
    public event Action PersonSynced;

    /// <summary>
    /// Raised for each person dropped (missing, no photo, or a non-fatal sync error) and also once
    /// for each group of a person that could not be resolved, so it can fire several times for a
    /// person who is still saved.
    /// </summary>
    public event Action PersonSkipped;

    public async Task ProcessFacesAsync(IExternalFaceProvider externalProvider, IModuleSession store, CancellationToken cancellationToken)
    {
        // The total is read once up front, so persons added on the provider during the run are not
        // paged in.
        var personsCount = await externalProvider.GetPersonsCountAsync();
        // The offset advances by the real batch size rather than _bulkLength: with 250 persons and
        // batches of 100, offsets run 0, 100, 200, the last batch returns 50 and i reaches 250.
        for (var i = 0; i < personsCount;)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var persons = (await externalProvider.GetPersonsAsync(i, _bulkLength)).ToList();
            // An empty batch ends the loop even if the count says more remain, which keeps a
            // shrinking source from making it spin forever.
            if (!persons.Any())
                break;

            await ProceedToUpdatePersons(persons, externalProvider, store, cancellationToken);

            i += persons.Count;
        }
    }

    private async Task ProceedToUpdatePersons(
        List<ExternalPersonDescription> externalPersons,
        IExternalFaceProvider externalProvider,
        IModuleSession store,
        CancellationToken cancellationToken)
    {
        foreach (var externalPerson in externalPersons)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The name is built only for log messages.
            var personName = $"{externalPerson.SecondName} {externalPerson.FirstName} {externalPerson.Patronymic} ";

            try
            {
                // The batch entry is only a summary; the full record with photo and group ids is
                // fetched per person, and null means the provider no longer has it.
                var personDescription = await externalProvider.FindPersonWithPhotoByIdAsync(externalPerson.ExternalId);
                if (personDescription == null)
                {
                    _logger.LogInfo($"Skip person ({personName}) with external ID = {externalPerson.ExternalId}. Dismissed?");
                    OnPersonSkipped();
                    continue;
                }

                if (!personDescription.HasPhoto)
                {
                    _logger.LogInfo($"Skip person ({personName}) with external ID = {externalPerson.ExternalId}. No photo.");
                    OnPersonSkipped();
                    continue;
                }

                // Groups are resolved before the stored face is looked up, so a missing group may
                // already be created in the store even if saving this person later fails.
                var groupIds = await CreateExternalGroupsIds(personDescription, externalProvider, store, personName);

                var now = DateTime.UtcNow;

                // The stored face is looked up by the external ID used as its name, which is how
                // an existing record is matched to the external person.
                var createdPerson = await store.FindBasicFaceByNameAsync(personDescription.ExternalId);
                if (createdPerson != null)
                {
                    // The existing Id is kept so the update replaces the same stored record.
                    var newPerson = new ExternalPersonWithGroups(
                        createdPerson.Id,
                        personDescription.ExternalId,
                        personDescription.FirstName,
                        personDescription.Patronymic,
                        personDescription.SecondName,
                        personDescription.AdditionalInfo,
                        now,
                        personDescription.ExternalSystemId,
                        groupIds,
                        personDescription.FaceImagesInBase64);

                    // When the rebuilt record equals the stored one, no write happens but the
                    // person still counts as synced.
                    if (createdPerson.Equals(newPerson))
                    {
                        OnPersonSynced();
                        continue;
                    }

                    await store.UpdateBasicFaceAsync(newPerson);
                }
                else
                {
                    var newPerson = new ExternalPersonWithGroups(
                        Guid.NewGuid(),
                        personDescription.ExternalId,
                        personDescription.FirstName,
                        personDescription.Patronymic,
                        personDescription.SecondName,
                        personDescription.AdditionalInfo,
                        now,
                        personDescription.ExternalSystemId,
                        groupIds,
                        personDescription.FaceImagesInBase64);

                    await store.AddBasicFaceAsync(newPerson);
                }

                OnPersonSynced();
            }
            catch (SynchronizationException sex)
            {
                // Connection and file-system sync errors are rethrown and end the whole run; any
                // exception that is not a SynchronizationException also propagates.
                if (sex is ExternalSystemDataSync.Common.ExternalSystemConnectionException || sex is FileSystemSyncException)
                    throw;

                // Every other SynchronizationException is logged and the person counted as
                // skipped.
                _logger.LogInfo($"Skip person ({personName}) with external ID={externalPerson.ExternalId}. {Environment.NewLine} {sex.Message}");
                OnPersonSkipped();
            }
        }
    }

    /// <summary>
    /// Отображает список групп с внешней системы в id бд системы распознавания.
    /// </summary>
    /// <param name="personDescription">Описание лица на внешней системе.</param>
    /// <param name="externalProvider">Провайдер внешней системы.</param>
    /// <param name="store">База данных для синхронизации.</param>
    /// <param name="personName">Имя лица.</param>
    /// <returns>Id бд системы распознавания занесенных с внешней системы.</returns>
    private async Task<List<Guid>> CreateExternalGroupsIds(
        ExternalPersonDescriptionWithPhoto personDescription,
        IExternalFaceProvider externalProvider,
        IModuleSession store,
        string personName)
    {
        var groupIds = new List<Guid>();

        // Each external group id is resolved in order; unresolved ones are left out, so the
        // returned list can be shorter than the input or empty.
        foreach (var externalGroupId in personDescription.ExternalGroupsIds)
        {
            var groupDescription = await GetGroupFromDatabaseAsync(externalGroupId, externalProvider, store);
            if (groupDescription == null)
            {
                _logger.LogInfo($"Can't assign group with external ID={externalGroupId} to person ({personName})");
                OnPersonSkipped();
                continue;
            }

            var groupId = groupDescription.Id;

            groupIds.Add(groupId);
        }

        return groupIds;
    }

    /// <summary>
    /// Метод создает в базе данных системы распознавания категорию лица полученную с внешней системы, если ее не существует в базе данных.
    /// </summary>
    /// <param name="externalGroupId">Id группы с внешней системы.</param>
    /// <param name="externalProvider">Провайдер внешней системы.</param>
    /// <param name="store">База данных для синхронизации.</param>
    /// <returns>Категория лица из БД системы распознавания</returns>
    private async Task<ColoredExternalItem> GetGroupFromDatabaseAsync(
        string externalGroupId, 
        IExternalFaceProvider externalProvider,
        IModuleSession store)
    {
        // A group already present in the store is reused, so the provider is only queried for
        // groups not yet stored locally.
        ColoredExternalItem groupDescription = await store.FindExpertFaceByNameAsync(externalGroupId);
        if (groupDescription != null)
            return groupDescription;

        // Called only when the group is missing locally; a group the external system no longer
        // returns yields null.
        var externalGroup = await externalProvider.FindGroupByIdAsync(externalGroupId);
        if (externalGroup == null)
            return null;

        // The new group is created from the external group's Name.
        groupDescription = await store.CreateExpertFaceAsync(externalGroup.Name);

        return groupDescription;
    }

    private void OnPersonSynced()
    {
        PersonSynced?.Invoke();
    }

    private void OnPersonSkipped()
    {
        PersonSkipped?.Invoke();
    }
}
