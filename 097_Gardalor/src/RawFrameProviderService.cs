/*
 * Creates frame providers that serve decoded frames over shared memory, all backed by the one
 * FrameDecodingService given at construction. CreateProvider builds a server on global shared
 * memory for a given raw-frame source, and CreateLocalProvider a client-side one with no source.
 */
using Gardalor;
using System;
using Gardalor.RealTimeFrameProviding;

internal class RawFrameProviderService : IService, ServerLauncher
{
	#region Private Fields

	private readonly FrameDecodingService _frameDecodingService;

	#endregion Private Fields

	#region Constructors

	public RawFrameProviderService(FrameDecodingService frameDecodingService)
	{
		if (frameDecodingService == null)
		{
			throw new ArgumentNullException("frameDecodingService");
		}
		_frameDecodingService = frameDecodingService;
	}

	#endregion Constructors

	#region Public Methods

	public IFrameProvider CreateProvider(FrameProviderFinderBase rawFramesProviderSource)
	{
		if (rawFramesProviderSource == null)
		{
			throw new ArgumentNullException("rawFramesProviderSource");
		}

		var mutexWatcher = new EmbeddedServerMutexWatcher();
		var sharedMemoryProvider = new GlobalSharedMemoryProvider();
		var frameProvider = new Macroscop.Decoders.DecodingServer(_frameDecodingService, sharedMemoryProvider, rawFramesProviderSource);
		// The mutex watcher lives as long as the provider and is disposed only when the provider
		// raises Disposed, so the provider must be disposed to release it.
		frameProvider.Disposed += (sender, e) => mutexWatcher.Dispose();
		return frameProvider;
	}

	public IFrameProvider CreateLocalProvider()
	{
		var sharedMemoryProvider = new SharedMemoryClientPlatform();
		return new Macroscop.Decoders.DecodingServer(_frameDecodingService, sharedMemoryProvider, null);
	}

	#endregion Public Methods
}
