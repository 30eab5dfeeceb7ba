/*
 * Hands out a System.IO.Stream through GetStream.
 */
using System.IO;

public interface IStreamProvider
{
  System.IO.Stream GetStream();
}
