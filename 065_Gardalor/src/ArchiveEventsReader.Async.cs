using System.Threading.Tasks;
using Gardalor.Archiving;

/// <summary>
/// The reader's asynchronous journal search (IArchiveEventsReader.FindUnifiedLogEventsAsync).
/// </summary>
public partial class ArchiveEventsReader
{
    /// <summary>
    /// Runs the blocking FindUnifiedLogEvents on a dedicated long-running thread, as
    /// ArchiveReaderExtensions.FindSpecialEventsAsync does for the special-list search.
    /// </summary>
    public async Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams)
    {
        var task = new Task<FindUnifiedLogEventsResult>(
            () => FindUnifiedLogEvents(searchParams)
            , TaskCreationOptions.LongRunning);
        task.Start();
        return await task;
    }
}
