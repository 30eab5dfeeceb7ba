/*
 * Serves as the incoming half of an HTTP-tunnelled session. Each ReceiveMessage reads one chunk
 * from the network client and decodes it as UTF-8. SendMessage passes text straight to the
 * supplied channel, which HttpSessionManager sets to the session queue read by the GET channel.
 */
using System;
using System.Text;
using Gardalor;

internal class HttpPostChannel : TextMessager
{
	public readonly string SessionCookie;

	private readonly IBytesHandleManager netClient;

	private readonly IMessageChannel messageSender;

	public HttpPostChannel(IBytesHandleManager netClient, IBytesMemoryManager bytesMemoryManager, IMessageChannel externalMessageReceiver, string xSessionCookie)
		: base(bytesMemoryManager)
	{
		if (netClient == null)
		{
			throw new ArgumentNullException("netClient");
		}
		this.netClient = netClient;
		messageSender = externalMessageReceiver;
		SessionCookie = xSessionCookie;
	}

	public override string ReceiveMessage()
	{
		// The channel is checked before the blocking Acquire and again after it, because it may be
		// disposed while the read is waiting.
		ThrowIfDisposed();
		using (IReferencedBytes referencedBytes = netClient.Acquire(memoryManager))
		{
			ThrowIfDisposed();
			return Encoding.UTF8.GetString(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length);
		}
	}

	public override void SendMessage(string text)
	{
		messageSender.SendMessage(text);
	}
}
