/*
 * Removes locally stored persons whose external record is gone or has no photo, reading the local
 * store page by page and checking each person against an external face provider. SyncPersonsAsync
 * drives the paging, and RemovePersonsAsync decides for each person and deletes. Each deletion or
 * logged skip raises an event, and the deleted count links the two methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ExternalSystemSync;
using ExternalSystemDataSync.Common;

internal class ExternalPersonSync
{
    private readonly int _batchSize;
    private readonly IMcLogger _logger;
    /// <summary>
    /// Running total across all pages and never reset; only its change over one page is used.
    /// </summary>
    private int _deletedRowsCount;

    public ExternalPersonSync(int batchSize, IMcLogger logger)
    {
        _batchSize = batchSize;
        _logger = logger;
    }

    public event Action PersonDeleted;

    public event Action PersonSkipped;

    public async Task SyncPersonsAsync(IExternalFaceProvider externalFaceProvider, IModuleSession session, CancellationToken cancellationToken)
    {
        int total = await session.CountBasicFacesAsync();
        for (int processedRowsCount = 0; processedRowsCount < total;)
        {
            cancellationToken.ThrowIfCancellationRequested();
            List<ExternalPerson> persons = (await session.GetBasicFacesPageAsync(processedRowsCount, _batchSize)).ToList<ExternalPerson>();

            int deletedBefore = _deletedRowsCount;
            await RemovePersonsAsync(persons, externalFaceProvider, session, cancellationToken);
            // Deleted rows shift later rows down, so the page offset moves forward only by the
            // survivors.
            int deletedInPage = _deletedRowsCount - deletedBefore;
            if (persons.Count != 0)
            {
                // Example: a page of 10 with 3 deleted moves the offset by 7, and total drops by
                // 3.
                processedRowsCount += persons.Count - deletedInPage;
                total -= deletedInPage;
            }
            else
            {
                // An empty page ends the loop even if the count said more rows remain.
                break;
            }
        }
    }

    private async Task RemovePersonsAsync(IEnumerable<ExternalPerson> persons, IExternalFaceProvider externalFaceProvider, IModuleSession session, CancellationToken cancellationToken)
    {
        foreach (ExternalPerson item in persons)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Persons with no external key are never checked or deleted.
                if (!item.HasExternalKey())
                {
                    continue;
                }

                ExternalPersonDescriptionWithPhoto externalPerson = await externalFaceProvider.FindPersonWithPhotoByIdAsync(item.ExternalKey);
                // The person is kept only when the external record exists and has a photo.
                if (externalPerson != null && externalPerson.HasPhoto)
                {
                    continue;
                }

                await session.DeleteBasicFaceAsync(item.Id);
                _deletedRowsCount++;
                OnPersonDeleted();
            }
            catch (SynchronizationException ex)
            {
                // File system and connection failures end the whole run.
                if (ex is FileSystemSyncException || ex is ExternalSystemConnectionException)
                {
                    throw;
                }

                // Per-person data or external errors skip this person only and go on to the next.
                if (ex is PersonDataException || ex is ExternalSystemException)
                {
                    string personName = string.Format("{0} {1} {2} ", item.SecondName, item.FirstName, item.Patronymic);
                    _logger.LogInfo(string.Format("Skip delete person ({0}) with external ID={1}.", personName, item.ExternalKey) + string.Format("{0} {1} ", Environment.NewLine, ex.Message));
                    OnPersonSkipped();
                }
            }
        }
    }

    private void OnPersonDeleted()
    {
        PersonDeleted?.Invoke();
    }

    private void OnPersonSkipped()
    {
        PersonSkipped?.Invoke();
    }
}
