/*
 * Adapts a TcpClient to IBytesHandleManager. Acquire reads from the stream, Release writes a byte
 * range, GetReferenceCount reports pending bytes and Reset closes the connection.
 */
using System.IO;
using Gardalor;

internal class TcpNetClient : IBytesHandleManager
{
	private readonly System.Net.Sockets.TcpClient tcpClient;

	private readonly int bufferSize;

	public string GetRemoteEndPoint()
	{
		return tcpClient.Client.RemoteEndPoint.ToString();
	}

	public TcpNetClient(System.Net.Sockets.TcpClient tcpClient, int bufferSize = 51200)
	{
		this.tcpClient = tcpClient;
		this.bufferSize = bufferSize;
	}

	public IReferencedBytes Acquire(IBytesMemoryManager bytesMemoryManager)
	{
		// Reads into a bufferSize buffer until the socket has no more bytes available, then
		// returns what was read. Message boundaries are not parsed. For example, a 300-byte
		// request read in one call with Available at 0 yields a 300-byte sub-range.
		using (IReferencedBytes referencedBytes = bytesMemoryManager.CreateReferencedBytes(bufferSize))
		{
			int totalRead = 0;
			while (totalRead < referencedBytes.Length)
			{
				int bytesRead = tcpClient.GetStream().Read(referencedBytes.Buffer, referencedBytes.Offset + totalRead, referencedBytes.Length - totalRead);
				// A read of zero bytes, meaning the stream has ended, is reported as an
				// IOException.
				if (bytesRead <= 0)
				{
					throw new IOException("NetClient: Couldn't read from network (timeout).");
				}
				totalRead += bytesRead;
				if (tcpClient.Available <= 0)
				{
					return referencedBytes.CreateSubReferencedBytes(0, totalRead);
				}
			}
			// The loop exits only when the buffer is full and data is still pending. With the
			// default of 51200 bytes, a larger burst fails.
			throw new IOException("NetClient: Couldn't read from network (too much packet).");
		}
	}

	public void Release(IReferencedBytes referencedBytes)
	{
		// The whole range is written in one blocking call.
		tcpClient.GetStream().Write(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length);
	}

	public int GetReferenceCount()
	{
		return tcpClient.Available;
	}

	public void Reset()
	{
		tcpClient.Close();
	}
}
