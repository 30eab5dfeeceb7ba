/*
 * Runs one RTSP client request on its own below-normal-priority thread. Start creates and launches
 * the thread, and Run checks the flood guard, then builds a RtspSessionHandler2 and processes it.
 * Completed is raised when Run ends, or when Start fails. Dispose may be called from another
 * thread, and _sync decides whether Run's handler gets stored for Dispose to tear down or gets
 * discarded unused.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using Gardalor.ClientServer.Rtsp.Utils;
using Gardalor.Util;

internal class RtspRequestWorker : IDisposable
{
	/// <summary>
	/// Raised from OnCompleted with this worker as the argument: on the worker thread after Run, or
	/// on the caller's thread when Start throws.
	/// </summary>
	public event Action<RtspRequestWorker> Completed;

	public RtspRequestWorker(RtspSession rtspRequestParams)
	{
		if (rtspRequestParams == null)
		{
			throw new ArgumentNullException("rtspRequestParams");
		}
		this._session = rtspRequestParams;
	}

	public void Start()
	{
		try
		{
			this.ThrowIfDisposed();
			Thread thread = ThreadUtils.CreateThread(new ThreadStart(this.Run), "RtspRequest: " + this._session.NetClient.GetRemoteEndPoint());
			thread.Priority = ThreadPriority.BelowNormal;
			thread.Start();
		}
		catch (Exception)
		{
			// Run never got to report, so Completed is raised here before rethrowing, so the owner
			// still hears that this request ended.
			this.OnCompleted();
			throw;
		}
	}

	private void ThrowIfDisposed()
	{
		if (this._disposed)
		{
			throw new ObjectDisposedException("RtspRequest");
		}
	}

	private void Run()
	{
		try
		{
			try
			{
				try
				{
					RtspLog.Debug("+++Request started");
					if (this._session.FloodGuard.IsBanned(this._session.NetClient.GetRemoteEndPoint()))
					{
						RtspLog.Info("Antiflood ban.");
					}
					else
					{
						RtspSessionHandler2 handler = new RtspSessionHandler2(this._session.NetClient, this._session.SourceInfoProvider, this._session.PayloadFactory, this._session.BytesMemory, this._session.Timeout);
						// This lock pairs with the one in Dispose: either the handler is stored
						// before _disposed is set, so Dispose will dispose it, or Dispose already
						// ran and the handler is never stored.
						lock (this._sync)
						{
							if (!this._disposed)
							{
								this._handler = handler;
							}
						}
						if (this._handler == handler)
						{
							handler.Process();
						}
						else
						{
							// Dispose won the race, so the new handler is disposed at once instead
							// of processed.
							using (handler)
							{
							}
						}
					}
				}
				catch (RtspAuthorizationException e)
				{
					RtspLog.Warning(e, "Rtsp Request (1)");
					// The failed authorization is recorded against the client's endpoint, feeding
					// the IsBanned check made at the start of later runs.
					this._session.FloodGuard.RegisterFailedAuthorization(this._session.NetClient.GetRemoteEndPoint());
				}
				catch (RtspTimeoutException e2)
				{
					// Disposing the handler mid-session can surface as these exceptions, so they
					// are logged only if this worker wasn't disposed.
					if (!this._disposed)
					{
						RtspLog.Warning(e2, "Rtsp Request (2)");
					}
				}
				catch (RtspTeardownException e3)
				{
					if (!this._disposed)
					{
						RtspLog.Warning(e3, "Rtsp Request (3)");
					}
				}
				catch (RtspDisposedException e4)
				{
					if (!this._disposed)
					{
						RtspLog.Warning(e4, "Rtsp Request (4)");
					}
				}
				catch (IOException e5)
				{
					if (!this._disposed)
					{
						RtspLog.Warning(e5, "Rtsp Request (5)");
					}
				}
				catch (Exception e6)
				{
					if (!this._disposed)
					{
						RtspLog.Error(e6, "Rtsp Request (6)");
					}
				}
			}
			finally
			{
				this.OnCompleted();
			}
		}
		catch (Exception e7)
		{
			RtspLog.Error(e7, "Rtsp Request (7)");
		}
	}

	private void OnCompleted()
	{
		RtspLog.Debug("---Request finished");
		Action<RtspRequestWorker> completed = this.Completed;
		if (completed != null)
		{
			completed(this);
		}
	}

	public void Dispose()
	{
		lock (this._sync)
		{
			// Later calls return here; _handler is null if Run never stored one, and using on null
			// skips Dispose.
			if (this._disposed)
			{
				return;
			}
			this._disposed = true;
		}
		using (this._handler)
		{
		}
	}

	private readonly RtspSession _session;

	private volatile bool _disposed;

	private RtspSessionHandler2 _handler;

	private readonly object _sync = new object();
}
