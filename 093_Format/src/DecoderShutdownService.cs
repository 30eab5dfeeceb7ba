/*
 * On host shutdown, stops the external decoder pool process and closes its request buffer.
 */
using Gardalor;

internal class DecoderShutdownService : ServiceBase, IService
{
	public void Shutdown()
	{
		ExternalProcessJpegDecoder.ShutdownPool();
	}
}
