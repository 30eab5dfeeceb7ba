/// <summary>
/// The role of this server in replication: a replication server copies other servers' archives, an archive server
/// keeps them.
/// </summary>
internal interface IReplicationServerInfo
{
	bool IsReplicationServer { get; }

	bool IsArchiveServer { get; }
}
