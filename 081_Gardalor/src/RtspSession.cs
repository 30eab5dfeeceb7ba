/*
 * Bundles the per-connection objects that a request worker needs: the network client, archive
 * session reader, payload factory, memory manager, flood guard and timeout. The constructor
 * rejects a null for each reference argument and keeps them read-only. The class disposes nothing
 * itself; RtspServer disposes the reader and memory manager and resets the client when the worker
 * completes or the server is disposed.
 */
using System;
using Gardalor;

internal class RtspSession
{
	private readonly IBytesHandleManager _netClient;
	private readonly IBytesMemoryManager _bytesMemory;
	private readonly AntiFlooder _floodGuard;
	private readonly int _timeout;
	private readonly IArchiveSessionReader _sourceInfoProvider;
	private readonly IPayloadFactory _payloadFactory;

	public IBytesHandleManager NetClient
	{
		get
		{
			return _netClient;
		}
	}

	public IArchiveSessionReader SourceInfoProvider
	{
		get
		{
			return _sourceInfoProvider;
		}
	}

	public IPayloadFactory PayloadFactory
	{
		get
		{
			return _payloadFactory;
		}
	}

	public IBytesMemoryManager BytesMemory
	{
		get
		{
			return _bytesMemory;
		}
	}

	public AntiFlooder FloodGuard
	{
		get
		{
			return _floodGuard;
		}
	}

	public int Timeout
	{
		get
		{
			return _timeout;
		}
	}

	/// <summary>
	/// The timeout is stored without checks; RtspServer passes the same value it sets as the socket
	/// receive and send timeout, which is in milliseconds.
	/// </summary>
	public RtspSession(IBytesHandleManager netClient, IArchiveSessionReader mediaSourceInfoProvider, IPayloadFactory textMessagersProvider, IBytesMemoryManager bytesMemoryManager, AntiFlooder antiFlooder, int timeout)
	{
		if (netClient == null)
		{
			throw new ArgumentNullException("netClient");
		}
		if (mediaSourceInfoProvider == null)
		{
			throw new ArgumentNullException("mediaSourceInfoProvider");
		}
		if (textMessagersProvider == null)
		{
			throw new ArgumentNullException("textMessagersProvider");
		}
		if (bytesMemoryManager == null)
		{
			throw new ArgumentNullException("bytesMemoryManager");
		}
		if (antiFlooder == null)
		{
			throw new ArgumentNullException("antiFlooder");
		}
		_netClient = netClient;
		_sourceInfoProvider = mediaSourceInfoProvider;
		_payloadFactory = textMessagersProvider;
		_bytesMemory = bytesMemoryManager;
		_floodGuard = antiFlooder;
		_timeout = timeout;
	}
}
