using System;

/// <summary>
/// The archive engine's own source id: the key its drive collection (ArchiveStorageManager) keeps this server's
/// archive files under. It stands here as ArchiveManager2.cs declares it, while ArchiveManager2.cs does not compile;
/// this part goes when ArchiveManager2.cs comes in.
/// </summary>
public partial class ArchiveManager2
{
	public static Guid ServerSourceId = new Guid("56D63197-2F88-4ce0-8CB3-C18310A11BCB");
}
