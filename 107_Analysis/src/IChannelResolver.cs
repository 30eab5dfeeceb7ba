/// <summary>
/// Resolves a folder string and an integer into an IImageEncoder instance.
/// </summary>
public interface IChannelResolver
{
  Gardalor.Analysis.IImageEncoder ResolveChannel( string getFolder, int v );
}
