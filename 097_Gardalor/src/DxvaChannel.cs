/*
 * Represents a decoding channel identified by a Guid. CanDecode is handed to an injected
 * subscription matcher, and listeners can be told about updates and about disposal.
 */
using System;
using System.Collections.Concurrent;

using QuabeTec.DecodingServer.ClientSide.Dxva;
using QuabeTec.DecodingServer.Common;

internal class DxvaChannel : IDisposable, IDecodeSession
{
	private readonly Guid _channelId;

	private readonly ISubscriptionMatcher _subscriptionMatcher;

	public event Action<DxvaChannel> Disposed;

	public event Action ChannelUpdated;

	public Guid ChannelId => _channelId;

	public DxvaChannel(Guid channelId, ISubscriptionMatcher dxvaDecodingChecker)
	{
		if (dxvaDecodingChecker == null)
		{
			throw new ArgumentNullException("dxvaDecodingChecker");
		}

		_channelId = channelId;
		_subscriptionMatcher = dxvaDecodingChecker;
	}

	public bool CanDecode(DecodeRequest request)
	{
		return _subscriptionMatcher.MatchesSubscriber(ChannelId, request);
	}

	public void RaiseChannelUpdated()
	{
		ChannelUpdated?.Invoke();
	}

	public void Dispose()
	{
		// Update handlers are dropped first, so none fire after disposal. Disposed handlers
		// receive this instance and are then cleared, so a second Dispose notifies no one.
		ChannelUpdated = null;
		Disposed?.Invoke(this);
		Disposed = null;
	}
}
