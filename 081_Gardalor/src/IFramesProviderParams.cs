/// <summary>
/// The parameters a frames provider was made with (live: LiveFramesProviderParams, archive:
/// ArchiveFramesProviderParams), as the provider gives them back (GetProviderParams).
/// </summary>
public interface IFramesProviderParams
{
}
