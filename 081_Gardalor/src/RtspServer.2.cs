/*
 * Accepts TCP connections on a background thread and, for each one, builds an RtspSession and an
 * RtspRequestWorker, registering the pair in a dictionary guarded by _syncRoot. Start launches the
 * accept loop. Dispose sets the disposed flag, stops the listener and tears down every registered
 * pair. When a worker raises Completed, its pair is removed and the session's resources are
 * released, so each session is released by whichever of completion or Dispose takes it out of the
 * dictionary first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Util;

internal class RtspServer : IDisposable
{
	private readonly int _port;
	private readonly ISessionProvider _sessionProvider;
	private readonly IPayloadFactory _payloadFactory;
	private readonly int _timeout;
	/// <summary>
	/// Maps each live worker to its session so that completion or Dispose can release the session's
	/// reader, memory manager and network client; it is touched only under _syncRoot.
	/// </summary>
	private readonly Dictionary<RtspRequestWorker, RtspSession> _workers = new Dictionary<RtspRequestWorker, RtspSession>();
	private readonly object _syncRoot = new object();

	/// <summary>
	/// Volatile so that the accept loop on the listener thread sees the flag that Dispose sets on
	/// another thread.
	/// </summary>
	private volatile bool _disposed;
	private volatile TcpListener _listener;

	public RtspServer(ISessionProvider mediaSourcesProviderCreator, int port = 554, int timeout = 30000)
	{
		if (mediaSourcesProviderCreator == null)
		{
			throw new ArgumentNullException("mediaSourcesProviderCreator");
		}
		_sessionProvider = mediaSourcesProviderCreator;
		_port = port;
		_timeout = timeout;
		// One payload factory is shared by every session this server creates.
		_payloadFactory = new HttpSessionManager(timeout);
	}

	public void Dispose()
	{
		try
		{
			if (_disposed)
			{
				return;
			}
			_disposed = true;
			var listener = _listener;
			if (listener != null)
			{
				// Stopping the listener makes a blocked AcceptTcpClient throw, which lets the
				// accept loop see _disposed and exit.
				listener.Stop();
			}
			List<KeyValuePair<RtspRequestWorker, RtspSession>> workers;
			lock (_syncRoot)
			{
				// The snapshot is taken and the dictionary cleared under the lock, and disposal
				// then runs outside it; a later OnWorkerCompleted then finds no session and does
				// not release it a second time.
				workers = _workers.ToList();
				_workers.Clear();
			}
			foreach (var pair in workers)
			{
				pair.Key.Dispose();
				pair.Value.SourceInfoProvider.Dispose();
				pair.Value.BytesMemory.Dispose();
				pair.Value.NetClient.Reset();
			}
			_sessionProvider.Dispose();
		}
		catch (Exception ex)
		{
			Logger.WriteExceptionInfo(ex, "RtspServer->Dispose");
		}
	}

	public void Start()
	{
		// Listen runs on its own thread, so Start returns at once.
		ThreadUtils.CreateThread(Listen, "RtspServer").Start();
	}

	private void Listen()
	{
		try
		{
			Logger.WriteInfo(string.Format("Starting TcpListener, port={0}", _port));
			var listener = new TcpListener(IPAddress.Any, _port);
			_listener = listener;
			// One AntiFlooder instance is shared by all sessions accepted by this listener.
			var antiFlooder = new AntiFlooder();
			try
			{
				listener.Start();
				Logger.WriteInfo("Started TcpListener");
				while (!_disposed)
				{
					try
					{
						var client = listener.AcceptTcpClient();
						// A connection accepted after Dispose is closed instead of served.
						if (_disposed)
						{
							client.Close();
							break;
						}
						RtspRequestWorker worker;
						RtspSession session;
						try
						{
							client.ReceiveTimeout = _timeout;
							client.SendTimeout = _timeout;
							var bytesMemory = BytesMemoryManagerFactory.Create(16777216L, 524288);
							// If building the client, reader, session or worker throws, the
							// per-connection memory manager is disposed before the error
							// propagates.
							try
							{
								var netClient = new TcpNetClient(client, 51200);
								var sessionReader = _sessionProvider.OpenSession();
								session = new RtspSession(netClient, sessionReader, _payloadFactory, bytesMemory, antiFlooder, _timeout);
								worker = new RtspRequestWorker(session);
							}
							catch
							{
								bytesMemory.Dispose();
								throw;
							}
						}
						catch
						{
							// Any setup failure closes the socket and rethrows to the loop's
							// handler, which logs the error and waits 50 ms before accepting
							// again.
							client.Close();
							throw;
						}
						// The handler is attached and the pair registered before Start, so a
						// worker that completes at once can still find and remove its pair.
						worker.Completed += OnWorkerCompleted;
						lock (_syncRoot)
						{
							_workers.Add(worker, session);
						}
						worker.Start();
					}
					catch (Exception ex)
					{
						Logger.WriteExceptionInfo(ex, "Rtsp Server (3)");
						Thread.Sleep(50);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.WriteExceptionInfo(ex, "Rtsp Server (0)");
			}
			finally
			{
				// Runs however the loop ends, including by exception, so the port is always
				// released.
				listener.Stop();
				Logger.WriteInfo("Stopped TcpListener");
			}
		}
		catch (Exception ex)
		{
			Logger.WriteExceptionInfo(ex, "Rtsp Server (1)");
		}
	}

	private void OnWorkerCompleted(RtspRequestWorker worker)
	{
		RtspSession session;
		lock (_syncRoot)
		{
			// If Dispose already took the pair, session stays null and only the worker itself is
			// disposed.
			if (_workers.TryGetValue(worker, out session))
			{
				_workers.Remove(worker);
			}
		}
		worker.Completed -= OnWorkerCompleted;
		using (worker)
		{
			if (session == null)
			{
				return;
			}
			session.SourceInfoProvider.Dispose();
			session.BytesMemory.Dispose();
			session.NetClient.Reset();
		}
	}
}
