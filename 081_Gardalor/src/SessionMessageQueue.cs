/*
 * Acts as an in-memory mailbox between the two connections of a tunnelled session. SendMessage
 * enqueues text, and ReceiveMessage waits up to receiveTimeoutMs for the next item. A null result
 * from Dequeue is treated as a timeout.
 */
using System;
using Gardalor;
using Gardalor.ClientServer.Rtsp.Utils;
using CommonTools.DataQueue;

internal class SessionMessageQueue : IDisposable, IMessageChannel
{
	public readonly string SessionCookie;

	private readonly int receiveTimeoutMs;

	private volatile bool disposed;

	private readonly DataQueue<string> messages = new DataQueue<string>(1, false, false);

	public SessionMessageQueue(string xSessionCookie, int recieveTimeoutMs)
	{
		SessionCookie = xSessionCookie;
		receiveTimeoutMs = recieveTimeoutMs;
	}

	public void Dispose()
	{
		try
		{
			if (!disposed)
			{
				// The flag is set before the queue is disposed, so concurrent callers see disposal
				// first.
				disposed = true;
				messages.Dispose();
			}
		}
		catch (Exception ex)
		{
			ErrorLogger.Log(ex, "Rtsp(534)");
		}
	}

	public string ReceiveMessage()
	{
		if (disposed)
		{
			throw new RtspDisposedException();
		}
		string message = messages.Dequeue(receiveTimeoutMs);
		if (message == null)
		{
			// A receive that waits longer than the timeout surfaces as RtspTimeoutException rather
			// than returning null.
			throw new RtspTimeoutException("Rtsp(30)");
		}
		return message;
	}

	public void SendMessage(string text)
	{
		// Null is refused because a dequeued null already means a timeout.
		if (text == null)
		{
			throw new ArgumentNullException("text");
		}
		if (disposed)
		{
			throw new RtspDisposedException();
		}
		messages.Enqueue(text);
	}
}
