/// <summary>
/// A command to the database saver (DbSaverBase): drop the buffered records of an archive and delete its table.
/// </summary>
public class DeleteArchiveContext : ContextBase
{
    public System.Guid ArchiveId;

    public string ArchiveName;
}
