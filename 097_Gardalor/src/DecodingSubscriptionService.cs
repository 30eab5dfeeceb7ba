/*
 * Manages decoding subscriptions in a concurrent dictionary keyed by the client's subscriber id.
 * Subscribe asks the decoding service for a CPU distributor over the raw frame provider for the
 * requested stream type. It wraps that distributor in a subscriber that writes decoded frames to
 * shared memory and ties disposal of the distributor to the subscriber's Disposed event.
 * Unsubscribe removes and disposes one subscriber, which in turn disposes its distributor; Dispose
 * does this for every stored subscriber and raises Disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal class DecodingSubscriptionService : IDisposable, IChannelSubscriptions
{
	#region Private Fields

	private readonly FrameDecodingService _frameDecodingService;
	private readonly IRawFramesProvider _rawFramesProvider;
	private readonly ConcurrentDictionary<Guid, DecodingSubscriber> subscribersById = new ConcurrentDictionary<Guid, DecodingSubscriber>();
	private readonly ISharedMemoryFactory _sharedMemoryBuffersFactory;
	private readonly IMcLogger _errorsLogger;

	#endregion

	public DecodingSubscriptionService(FrameDecodingService frameDecodingService, IRawFramesProvider rawFramesProvider, ISharedMemoryFactory sharedMemoryBuffersFactory,IMcLogger errorsLogger)
	{
		if (frameDecodingService == null) {
			throw new ArgumentNullException ("frameDecodingService");
		}
		if (sharedMemoryBuffersFactory == null) {
			throw new ArgumentNullException ("sharedMemoryBuffersFactory");
		}
		if (errorsLogger == null) {
			throw new ArgumentNullException ("errorsLogger");
		}
		_frameDecodingService = frameDecodingService;
		_rawFramesProvider = rawFramesProvider;
		_sharedMemoryBuffersFactory = sharedMemoryBuffersFactory;
		_errorsLogger = errorsLogger;
	}

	#region Public Properties

	public int SubscriberCount {
		get {
			// The count is a snapshot and can change as soon as concurrent Subscribe or
			// Unsubscribe calls run.
			return subscribersById.Count;
		}
	}

	#endregion

	#region IDisposable Members

	/// <summary>
	/// Exceptions from building the distributor or the subscriber propagate before anything is
	/// stored, so the dictionary stays unchanged.
	/// </summary>
	public DecodingSubscriptionInfo Subscribe (DecodingChannel subscriptionParameters)
	{
		if (subscriptionParameters == null) {
			throw new ArgumentNullException ("subscriptionParameters");
		}

        var pipeDecodingInput = subscriptionParameters.DecodingSubscriber;
        var decodedAsyncDistributor = _frameDecodingService.CreateCpuAsyncDistributor(
                                            _rawFramesProvider,
                                            subscriptionParameters.StreamType,
                                            pipeDecodingInput);

        var namedPipeSubscriber = new DecodingSubscriber (decodedAsyncDistributor
			                               , pipeDecodingInput.SubscriberParams
			                               , _sharedMemoryBuffersFactory
			                               , _errorsLogger);
		// Hooked before the subscriber is stored, so disposing it later, from Unsubscribe or from
		// this service's Dispose, also disposes the distributor it reads from.
		namedPipeSubscriber.Disposed += (sender, args) => ((IDisposable)decodedAsyncDistributor).Dispose();

		// The key is the client's subscriber id (the one Unsubscribe is given), so a second subscription under the
		// same id is rejected here; the subscriber and distributor already built are left undisposed.
		if (subscribersById.TryAdd (pipeDecodingInput.SubscriberId, namedPipeSubscriber) == false) {
			throw new ArgumentException("decodingSubscriber: id duplicate");
		}

		// The returned id is the subscriber's own generated guid (naming its shared memory), which differs from the
		// client's subscriber id used as the dictionary key.
		return new DecodingSubscriptionInfo(namedPipeSubscriber.SubscriberId
                                    , namedPipeSubscriber.BufferCount);
	}

	public void Unsubscribe (Guid subscriberId)
	{
		DecodingSubscriber remSubscriber;
		// Removal is atomic, so when two callers unsubscribe the same id only one receives the
		// subscriber and disposes it; unknown ids are ignored.
		if (subscribersById.TryRemove (subscriberId, out remSubscriber)) {
			remSubscriber.Dispose ();
		}
	}

	public void Dispose ()
	{
		// Enumerating a ConcurrentDictionary tolerates concurrent changes, so this loop does not
		// throw if Subscribe or Unsubscribe runs at the same time.
		foreach (var subscriber in subscribersById.Values) {
			subscriber.Dispose ();
		}
		subscribersById.Clear ();

		if (Disposed != null) {
			Disposed (this, EventArgs.Empty);
		}
	}

	#endregion

	#region Public Events

	public event EventHandler Disposed;

	#endregion
}
