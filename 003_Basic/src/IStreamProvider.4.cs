/*
 * Declares one method that opens and returns a stream.
 */
using System.IO;

public interface IStreamProvider
{
	Stream OpenStream();
}
