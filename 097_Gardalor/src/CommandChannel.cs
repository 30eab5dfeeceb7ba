/*
 * Handles one request and response per call over two shared-memory regions named from the reader
 * id. A command frame is read from the "Commands_" region, deserialized, passed to a
 * caller-supplied converter, and the serialized result is written to the "CommandsResults_"
 * region. Both regions are created in the constructor, and one timeout, fixed there, bounds every
 * read and write. Close disposes both regions.
 */
using System;
using System.Threading;
using QuabeTec.DecodingServer.Common.SharedMemory;

internal class CommandChannel
{
	#region Private Fields

	private readonly IFrameReader commandsSharedMemory;

	private readonly ISharedMemoryAccessor commandResultSharedMemory;

	private readonly int timeoutMilliseconds;

	private readonly CommandSerializer asioSerializer = new CommandSerializer ();
	#endregion
	public CommandChannel (Guid readerId, TimeSpan timeout, ISharedMemoryFactory buffersFactory)
	{
		if (readerId == Guid.Empty) {
			throw new ArgumentException("readerId");
		}
		if (buffersFactory == null) {
			throw new ArgumentNullException("buffersFactory");
		}
		// Fractional milliseconds are truncated, so 1.9 ms becomes 1.
		timeoutMilliseconds = (int)timeout.TotalMilliseconds;
		// The {1:N} format writes the guid as 32 hex digits without hyphens, giving each reader id
		// its own pair of region names.
		commandsSharedMemory = buffersFactory.CreateSharedMemoryReader(string.Format("{0}{1:N}"
			, "Commands_"
			, readerId), SharedMemoryFileMode.Create, 8192, 1);
		commandResultSharedMemory = buffersFactory.CreateSharedMemoryAccessor(string.Format("{0}{1:N}"
			, "CommandsResults_"
			, readerId), SharedMemoryFileMode.Create, 8192, 1);
	}

	#region Public Methods

	public void WriteCommandsResult (IFrameConverter commandHandler, CancellationToken cancellationToken)
	{
		if (commandHandler == null)
		{
			throw new ArgumentNullException ("commandHandler");
		}

		// Nothing is written back if reading, deserializing or converting throws, because each
		// exception propagates before the write.
		byte[] commandBuffer = ReadCommandBuffer (cancellationToken);
        var command = asioSerializer.DeserializeCommand(commandBuffer);

        var commandResult = commandHandler.Convert (command);
        var commandResultBuffer = asioSerializer.SerializeResult(commandResult);

		commandResultSharedMemory.Write (commandResultBuffer, 0, commandResultBuffer.Length, timeoutMilliseconds, cancellationToken);
	}

	public void Close ()
	{			
		commandsSharedMemory.Dispose ();
		commandResultSharedMemory.Dispose ();
	}

	#endregion

	private byte[] ReadCommandBuffer (CancellationToken cancellationToken)
	{
		using (var dataResult = commandsSharedMemory.ReadFrame (timeoutMilliseconds, cancellationToken)) {
			using (var bufferWithData = dataResult.GetPlaneData ()) {
				// The array is built before the enclosing using blocks dispose the plane data and
				// then the frame.
				return UnsafeBytesExtensions.ToByteArray (bufferWithData);
			}
		}
	}
}
