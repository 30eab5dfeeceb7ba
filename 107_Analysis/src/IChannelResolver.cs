public interface IChannelResolver
{
  /// <summary>
  /// Returns an IImageEncoder for the given folder and number.
  /// </summary>
  IImageEncoder ResolveChannel( string getFolder, int v );
}
