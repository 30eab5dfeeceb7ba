/// <summary>
/// Maps an archive file name to information about its file type.
/// </summary>
internal interface IFileTypeResolver
{
	FileTypeInfo Resolve(ArchiveFileName fileName);
}
