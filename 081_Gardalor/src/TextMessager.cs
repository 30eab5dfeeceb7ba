/*
 * Base for text message channels that adds a one-shot Disposed notification and a disposed flag,
 * which subclasses check through ThrowIfDisposed. Receiving and sending are left to subclasses.
 */
using System;
using Gardalor;
using Gardalor.ClientServer.Rtsp.Utils;

// ReSharper disable once CheckNamespace
#pragma warning disable 693

abstract class TextMessager : IDisposable, IMessageChannel
{
	protected readonly IBytesMemoryManager memoryManager;
	private volatile bool disposed;

	public event Action<IMessageChannel> Disposed;

	protected TextMessager(IBytesMemoryManager memoryManager)
	{
		this.memoryManager = memoryManager;
	}

	public void Dispose()
	{
		try
		{
			if (disposed)
				return;
			// Copying and then clearing the event means subscribers are called at most once and
			// then released. An exception from a handler is logged, not rethrown.
			Action<IMessageChannel> handler = Disposed;
			Disposed = null;
			if (handler != null)
				handler(this);
			disposed = true;
		}
		catch (Exception exception)
		{
			Logger.WriteExceptionInfo(exception, "TextMessager->Dispose");
		}
	}

	protected void ThrowIfDisposed()
	{
		if (disposed)
			throw new RtspDisposedException("TextMessager already Disposed.");
	}

	public abstract string ReceiveMessage();

	public abstract void SendMessage(string text);
}
