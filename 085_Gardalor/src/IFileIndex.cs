/*
 * Declares adding archive files to an index and finding files for a position across repositories.
 */
using System.Collections.Generic;

internal interface IFileIndex
{
	void AddFile(ArchiveFile file);

	List<ArchiveFile> FindFiles(long position, List<IArchiveRepository> repositories);
}
