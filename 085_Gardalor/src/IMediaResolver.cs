/// <summary>
/// Contract resolving a media key into resolved media.
/// </summary>
interface IMediaResolver
{
	ResolvedMedia ResolveMedia(MediaKey key);
}
