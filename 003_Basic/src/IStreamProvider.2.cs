/*
 * Single method that opens and returns a Stream.
 */
using System.IO;

public interface IStreamProvider {
	Stream OpenStream();
}
