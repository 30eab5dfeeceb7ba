/// <summary>
/// Forwards both server-role checks straight to ArchiveServices on each read.
/// </summary>
class ReplicationServerInfo : IReplicationServerInfo
{
	public bool IsReplicationServer
	{
		get { return ArchiveServices.IsReplicationServer(); }
	}

	public bool IsArchiveServer
	{
		get { return ArchiveServices.IsArchiveServer(); }
	}
}
