/*
 * Serves as the outgoing half of an HTTP-tunnelled session. Text is UTF-8 encoded into a pooled
 * buffer and written to the network client, while reads are taken from the external message
 * channel. In HttpSessionManager, that channel is the session queue that the matching POST channel
 * fills.
 */
using System;
using System.Text;
using Gardalor;

internal class HttpGetChannel : TextMessager
{
	public readonly string SessionCookie;

	private readonly IMessageChannel messageReceiver;

	private readonly IBytesHandleManager netClient;

	public HttpGetChannel(IBytesHandleManager netClient, IBytesMemoryManager bytesMemoryManager, IMessageChannel externalMessageReceiver, string xSessionCookie)
		: base(bytesMemoryManager)
	{
		if (netClient == null)
		{
			throw new ArgumentNullException("netClient");
		}
		if (externalMessageReceiver == null)
		{
			throw new ArgumentNullException("externalMessageReceiver");
		}
		this.netClient = netClient;
		messageReceiver = externalMessageReceiver;
		SessionCookie = xSessionCookie;
	}

	public override string ReceiveMessage()
	{
		return messageReceiver.ReceiveMessage();
	}

	public override void SendMessage(string text)
	{
		// Null and empty text are both rejected with ArgumentNullException.
		if (string.IsNullOrEmpty(text))
		{
			throw new ArgumentNullException("text");
		}
		// UTF-8 needs at most three bytes per UTF-16 char, so four per char always fits. For
		// example, "OK" gets an 8-byte buffer, 2 bytes are encoded, and only the sub-range 0..2 is
		// written.
		using (IReferencedBytes referencedBytes = memoryManager.CreateReferencedBytes(text.Length * 4))
		{
			int byteCount = Encoding.UTF8.GetBytes(text, 0, text.Length, referencedBytes.Buffer, referencedBytes.Offset);
			if (byteCount <= 0)
			{
				throw new ArgumentOutOfRangeException("text");
			}
			// The disposal check comes after encoding and just before the network write.
			ThrowIfDisposed();
			using (IReferencedBytes referencedBytes2 = referencedBytes.CreateSubReferencedBytes(0, byteCount))
			{
				netClient.Release(referencedBytes2);
			}
		}
	}
}
