/// <summary>
/// Answers two separate checks, readiness and validity, for a folder key.
/// </summary>
internal interface ISequenceFilter
{
    bool IsReady(FolderKey folder);
    bool IsValid(FolderKey folder);
}
