/*
 * Pairs the GET and POST connections of each tunnelled session by their x-sessioncookie value.
 * CreateNamed, for GET, must run first: it creates the session queue and the GET channel.
 * CreateTagged, for POST, looks that queue up and wires the POST channel to feed it. Disposing
 * either channel tears down the whole session through RemoveSession. All three dictionaries are
 * touched only under syncRoot. Create serves plain connections with a NetClientChannel, which is
 * not tracked.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.ClientServer.Rtsp.Utils;

internal class HttpSessionManager : IPayloadFactory
{
	private readonly int receiveTimeoutMs;

	/// <summary>
	/// Every live session has an entry here, so this dictionary decides whether a cookie is known.
	/// </summary>
	private readonly Dictionary<string, SessionMessageQueue> sessionQueues = new Dictionary<string, SessionMessageQueue>();

	private readonly Dictionary<string, HttpGetChannel> getChannels = new Dictionary<string, HttpGetChannel>();

	private readonly Dictionary<string, HttpPostChannel> postChannels = new Dictionary<string, HttpPostChannel>();

	private readonly object syncRoot = new object();

	public HttpSessionManager(int recieveTimeoutMs)
	{
		receiveTimeoutMs = recieveTimeoutMs;
	}

	public IMessageChannel Create(IBytesHandleManager netClient, IBytesMemoryManager bytesMemoryManager)
	{
		lock (syncRoot)
		{
			return new NetClientChannel(netClient, bytesMemoryManager);
		}
	}

	public IMessageChannel CreateNamed(IBytesHandleManager netClient, IBytesMemoryManager bytesMemoryManager, string xSessionCookie)
	{
		lock (syncRoot)
		{
			// A second GET with a cookie already in use is rejected before anything is created.
			if (sessionQueues.ContainsKey(xSessionCookie))
			{
				throw new RtspException($"Can't process HttpGet command: dublicate xsessioncookie ({xSessionCookie}).");
			}
			SessionMessageQueue sessionQueue = new SessionMessageQueue(xSessionCookie, receiveTimeoutMs);
			HttpGetChannel getChannel = new HttpGetChannel(netClient, bytesMemoryManager, sessionQueue, xSessionCookie);
			// Disposing the GET channel ends the whole session, including its queue and any POST
			// channel.
			getChannel.Disposed += OnGetChannelDisposing;
			sessionQueues.Add(xSessionCookie, sessionQueue);
			getChannels.Add(xSessionCookie, getChannel);
			return getChannel;
		}
	}

	public IMessageChannel CreateTagged(IBytesHandleManager netClient, IBytesMemoryManager bytesMemoryManager, string xSessionCookie)
	{
		lock (syncRoot)
		{
			// A POST whose cookie has no prior GET fails, because there is no queue to deliver
			// into.
			if (!sessionQueues.TryGetValue(xSessionCookie, out var sessionQueue))
			{
				throw new RtspException($"Can't process HttpPost command: not found xsessioncookie ({xSessionCookie}).");
			}
			HttpPostChannel postChannel = new HttpPostChannel(netClient, bytesMemoryManager, sessionQueue, xSessionCookie);
			postChannel.Disposed += OnPostChannelDisposing;
			// Dictionary.Add throws ArgumentException if this cookie already has a POST channel.
			postChannels.Add(xSessionCookie, postChannel);
			return postChannel;
		}
	}

	private void OnPostChannelDisposing(IMessageChannel sender)
	{
		lock (syncRoot)
		{
			// A sender of any other type is ignored.
			HttpPostChannel postChannel = sender as HttpPostChannel;
			if (postChannel == null)
			{
				return;
			}
			string xSessionCookie = postChannel.SessionCookie;
			RemoveSession(xSessionCookie);
		}
	}

	private void OnGetChannelDisposing(IMessageChannel sender)
	{
		lock (syncRoot)
		{
			HttpGetChannel getChannel = sender as HttpGetChannel;
			if (getChannel == null)
			{
				return;
			}
			string xSessionCookie = getChannel.SessionCookie;
			RemoveSession(xSessionCookie);
		}
	}

	/// <summary>
	/// Each entry is removed before it is disposed. The lock is reentrant, so if Dispose raises
	/// Disposed on the same thread, the nested RemoveSession finds the entries already gone and
	/// does not dispose them twice. A cookie with no entries is a no-op.
	/// </summary>
	private void RemoveSession(string xSessionCookie)
	{
		if (sessionQueues.TryGetValue(xSessionCookie, out var sessionQueue))
		{
			sessionQueues.Remove(xSessionCookie);
			sessionQueue.Dispose();
		}
		if (postChannels.TryGetValue(xSessionCookie, out var postChannel))
		{
			postChannels.Remove(xSessionCookie);
			postChannel.Dispose();
		}
		if (getChannels.TryGetValue(xSessionCookie, out var getChannel))
		{
			getChannels.Remove(xSessionCookie);
			getChannel.Dispose();
		}
	}
}
