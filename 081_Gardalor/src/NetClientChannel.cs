/*
 * Carries RTSP text over a single network connection in both directions. A receive decodes one
 * Acquire chunk as UTF-8, and a send encodes the text into a pooled buffer and writes exactly the
 * encoded bytes.
 */
using System;
using System.Text;
using Gardalor;

internal class NetClientChannel : TextMessager
{
	private readonly IBytesHandleManager netClient;

	public NetClientChannel(IBytesHandleManager netClient, IBytesMemoryManager bytesMemoryManager)
		: base(bytesMemoryManager)
	{
		this.netClient = netClient;
	}

	public override string ReceiveMessage()
	{
		ThrowIfDisposed();
		// One Acquire is treated as one message. With TcpNetClient, that is whatever had arrived
		// when reading stopped.
		using (IReferencedBytes referencedBytes = netClient.Acquire(memoryManager))
		{
			ThrowIfDisposed();
			return Encoding.UTF8.GetString(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length);
		}
	}

	public override void SendMessage(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			throw new ArgumentNullException("text");
		}
		// Four bytes per char covers UTF-8's worst case. Only the first byteCount bytes are passed
		// to Release.
		using (IReferencedBytes referencedBytes = memoryManager.CreateReferencedBytes(text.Length * 4))
		{
			int byteCount = Encoding.UTF8.GetBytes(text, 0, text.Length, referencedBytes.Buffer, referencedBytes.Offset);
			if (byteCount <= 0)
			{
				throw new ArgumentOutOfRangeException("text");
			}
			ThrowIfDisposed();
			using (IReferencedBytes referencedBytes2 = referencedBytes.CreateSubReferencedBytes(0, byteCount))
			{
				netClient.Release(referencedBytes2);
			}
		}
	}
}
