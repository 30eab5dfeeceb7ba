// 065's ArchiveSourceProvider names the archive info source IArchiveInfoService: 014's IArchiveServerInfoSource (the same Start).
global using IArchiveInfoService = IArchiveServerInfoSource;
