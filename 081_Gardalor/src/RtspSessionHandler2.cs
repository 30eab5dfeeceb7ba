/*
 * Handles one client connection: it reads the first request from the network buffer, classifies
 * it, and takes one of three paths. An HTTP POST goes to ProcessHttpPost, which decodes base64
 * chunks and relays them over a tagged channel. An HTTP GET tunnel is answered and then carries
 * RTSP commands over a named channel, and anything else uses a plain channel. On the latter two
 * paths an RtspSessionHandler dispatches OPTIONS, DESCRIBE, SETUP, PLAY and TEARDOWN in a loop.
 * Dispose sets the flag the loops poll and disposes that session handler, which lets another
 * thread stop a running Process.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.IO;
using Gardalor;
using Gardalor.ClientServer.Rtsp.Requests;
using Gardalor.ClientServer.Rtsp.Utils;

internal class RtspSessionHandler2 : IDisposable
{
	public RtspSessionHandler2(IBytesHandleManager netClient, IArchiveSessionReader mediaSourceInfoProvider, IPayloadFactory textMessagersProvider, IBytesMemoryManager bytesMemoryManager, int timeout)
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
		this._netClient = netClient;
		this._sourceInfoProvider = mediaSourceInfoProvider;
		this._payloadFactory = textMessagersProvider;
		this._bytesMemoryManager = bytesMemoryManager;
		this._timeout = timeout;
	}

	public void Dispose()
	{
		try
		{
			// Repeat calls return, and exceptions are logged rather than thrown, so a caller's own
			// Dispose is not interrupted.
			if (this._disposed)
			{
				return;
			}
			this._disposed = true;
			using (this._sessionHandler)
			{
			}
		}
		catch (Exception e)
		{
			RtspLog.Error(e, "Rtsp(675)");
		}
	}

	public void Process()
	{
		string request;
		// The acquired buffer is released as soon as its bytes are decoded as UTF-8, and only the
		// string is kept.
		using (IReferencedBytes referencedBytes = this._netClient.Acquire(this._bytesMemoryManager))
		{
			request = Encoding.UTF8.GetString(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length);
		}
		if (string.IsNullOrEmpty(request))
		{
			throw new RtspException("Can't read command from network.");
		}
		CommandTypes commandTypes = RequestFactory.GetCommandType(request);
		if (commandTypes == CommandTypes.Unknown)
		{
			throw new RtspException("Can't parse Unknown command: " + request);
		}
		RtspLog.Info("First request: " + request);
		// POST never creates a session handler, and Process returns once the relay ends.
		if (commandTypes == CommandTypes.HttpPost)
		{
			this.ProcessHttpPost(this._payloadFactory, request);
			return;
		}
		// For a GET tunnel this replaces request and commandTypes with the first tunnelled
		// command, so the switch sees the real RTSP command, not the GET.
		using (IMessageChannel channel = this.CreateMessageChannel(this._payloadFactory, ref request, ref commandTypes))
		{
			// Kept in a field so Dispose can reach it from another thread.
			this._sessionHandler = new RtspSessionHandler(this._bytesMemoryManager, this._sourceInfoProvider, channel, this._timeout, this._netClient);
			// Besides _disposed, the loop ends only by an exception: an empty message, a command
			// type with no case here, or anything the session handler throws.
			while (!this._disposed)
			{
				switch (commandTypes)
				{
				case CommandTypes.Options:
					this._sessionHandler.HandleOptions(request);
					break;
				case CommandTypes.Describe:
					this._sessionHandler.HandleDescribe(request);
					break;
				case CommandTypes.Setup:
					this._sessionHandler.HandleSetup(request);
					break;
				case CommandTypes.Play:
					this._sessionHandler.HandlePlay(request);
					break;
				case CommandTypes.Teardown:
					this._sessionHandler.HandleTeardown(request);
					break;
				default:
					throw new RtspException("Can't parse unexpected command : " + commandTypes);
				}
				request = channel.ReceiveMessage();
				if (string.IsNullOrEmpty(request))
				{
					throw new RtspException("Can't parse empty string command.");
				}
				// Unlike the first request, Unknown is not rejected here, so it reaches the
				// default case on the next pass and throws there.
				commandTypes = RequestFactory.GetCommandType(request);
				RtspLog.Info("Additional request: " + request);
			}
		}
	}

	/// <summary>
	/// For an HTTP GET tunnel this answers the tunnel request and reads the first real command,
	/// replacing request and cmdType; for anything else the first request is itself the command.
	/// </summary>
	private IMessageChannel CreateMessageChannel(IPayloadFactory payloadFactory, ref string request, ref CommandTypes cmdType)
	{
		// Declared outside the try so the catch blocks can dispose a channel created before a
		// later step failed; if creation itself threw, it is still null and using skips it.
		IMessageChannel result = null;
		try
		{
			if (cmdType == CommandTypes.HttpGet)
			{
				HttpTunnelGetMessage textParseResults = HttpTunnelGetMessage.Parse(request);
				if (textParseResults == null)
				{
					throw new RtspException("Can't parse HttpGet command");
				}
				HttpTunnelResponse response = textParseResults.CreateResponse();
				result = payloadFactory.CreateNamed(this._netClient, this._bytesMemoryManager, textParseResults.Description);
				result.SendMessage(response.Serialize());
				request = result.ReceiveMessage();
				cmdType = RequestFactory.GetCommandType(request);
			}
			else
			{
				result = payloadFactory.Create(this._netClient, this._bytesMemoryManager);
			}
		}
		catch (RtspException)
		{
			using (result)
			{
			}
			throw;
		}
		catch (Exception e)
		{
			RtspLog.Warning(e, "Rtsp -> CreateTextMessager");
			using (result)
			{
			}
			throw;
		}
		return result;
	}

	private void ProcessHttpPost(IPayloadFactory payloadFactory, string request)
	{
		// Uses the DESCRIBE message parser: Description selects the tagged channel, and Base64Data
		// may already hold the first chunk.
		RtspDescribeMessage textParseResults = RtspDescribeMessage.Parse(request);
		if (textParseResults == null)
		{
			throw new RtspException("Can't parse HttpPost command.");
		}
		using (IMessageChannel channel = payloadFactory.CreateTagged(this._netClient, this._bytesMemoryManager, textParseResults.Description))
		{
			string base64Chunk = textParseResults.Base64Data;
			// A POST with no inline body gets its first chunk from the channel.
			if (string.IsNullOrEmpty(base64Chunk))
			{
				RtspLog.Info("Base64 Request before");
				base64Chunk = channel.ReceiveMessage();
			}
			if (string.IsNullOrEmpty(base64Chunk))
			{
				throw new RtspException("Can't parse HttpPost command : not found base64 content.");
			}
			while (!this._disposed)
			{
				// A chunk that is not valid base64 makes FromBase64String throw, which ends the
				// relay with an exception.
				byte[] bytes = Convert.FromBase64String(base64Chunk);
				string decodedRequest = Encoding.UTF8.GetString(bytes);
				channel.SendMessage(decodedRequest);
				base64Chunk = channel.ReceiveMessage();
				// An empty later chunk ends the relay normally, while an empty first chunk throws
				// above.
				if (string.IsNullOrEmpty(base64Chunk))
				{
					break;
				}
			}
		}
	}

	private readonly IBytesHandleManager _netClient;

	private readonly IArchiveSessionReader _sourceInfoProvider;

	private readonly IPayloadFactory _payloadFactory;

	private readonly IBytesMemoryManager _bytesMemoryManager;

	private readonly int _timeout;

	private volatile bool _disposed;

	private RtspSessionHandler _sessionHandler;
}
