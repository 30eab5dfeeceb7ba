/*
 * Runs the server side of one RTSP session over a message channel. Each Handle method parses one
 * request, checks its CSeq against the last accepted one and sends the serialized reply. SETUP
 * fixes the media source, creates the session id and records interleaved channels per track. PLAY
 * needs that same source and session, reports per-track timestamp and sequence number, then
 * streams frames until Dispose. TEARDOWN replies and then throws to end the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Gardalor;
using Gardalor.ClientServer.Rtsp.Utils;

// ReSharper disable once CheckNamespace
#pragma warning disable 693

class RtspSessionHandler : IDisposable
{
	private readonly IBytesMemoryManager memoryManager;
	private readonly IArchiveSessionReader sessionReader;
	private readonly IMessageChannel messageChannel;
	private readonly int readTimeout;
	private readonly IBytesHandleManager handleManager;
	private int? lastCSeq;
	private int? sessionId;
	private IMediaSource currentSource;

	/// <summary>
	/// Read by the ReceiveFrames loop between reads; volatile so that a Dispose from another thread
	/// is seen there.
	/// </summary>
	private volatile bool disposed;

	/// <summary>
	/// Tracks set up in this session with their interleaved channels, at most one entry per track
	/// name, kept in SETUP order.
	/// </summary>
	private readonly List<TrackReference> configuredTracks = new List<TrackReference>();

	public RtspSessionHandler(IBytesMemoryManager memoryManager, IArchiveSessionReader sessionReader,
		IMessageChannel messageChannel, int readTimeout, IBytesHandleManager handleManager)
	{
		this.memoryManager = memoryManager;
		this.sessionReader = sessionReader;
		this.messageChannel = messageChannel;
		this.readTimeout = readTimeout;
		this.handleManager = handleManager;
	}

	public void Dispose()
	{
		disposed = true;
	}

	public void HandleOptions(string message)
	{
		var options = RtspTeardownMessage.Parse(message);
		if (options == null)
			throw new RtspException("Can't parse Options command");
		if (!CheckIncomingSeq(options, ref lastCSeq))
			throw new RtspException("Can't parse Options command: Incorrect CSeq");
		var response = options.CreateResponse().Serialize();

		Logger.WriteDebug("Options response: " + response);
		messageChannel.SendMessage(response);
	}

	public void HandleDescribe(string message)
	{
		var describe = RtspPlayMessage.Parse(message);
		if (describe == null) throw new RtspException("Can't parse Describe command.");
		if (!CheckIncomingSeq(describe, ref lastCSeq))
			throw new RtspException("Can't parse Describe command: Incorrect CSeq.");

		var source = sessionReader.OpenReader(describe.Url, memoryManager);
		if (source == null) throw new RtspException("Can't parse Describe command: Source not found.");

		var sdp = describe.CreateResponse(describe.Url, source.GetTracks()).Serialize();

		Logger.WriteDebug("Describe response: " + sdp);
		messageChannel.SendMessage(sdp);
	}

	public void HandleSetup(string message)
	{
		var setup = SetupRequest.Parse(message);
		if (setup == null) throw new RtspException("Can't parse Setup command.");
		if (!CheckIncomingSeq(setup, ref lastCSeq))
			throw new RtspException("Can't parse Setup command: Incorrect CSeq.");

		var source = sessionReader.OpenReader(setup.Url, memoryManager);
		if (source == null) throw new RtspException("Can't parse Setup command: Source not found.");

		var track = source.GetTracks().FirstOrDefault(t => t.TrackName == setup.TrackId);
		if (track == null) throw new RtspException("Can't parse Setup command: Track not found.");

		// This is a plain reference comparison, so every SETUP, and the later PLAY, passes only if
		// OpenReader returns the same source object each time.
		if (currentSource != null && currentSource != source)
			throw new RtspException("Can't parse Setup command: Incorrect source.");

		currentSource = source;

		// The session id is made once per handler and reused by later SETUPs. Masking with
		// int.MaxValue clears the sign bit, so the id is never negative.
		if (!sessionId.HasValue)
		{
			var bytes = new byte[4];
			using (var random = RandomNumberGenerator.Create())
				random.GetBytes(bytes);
			sessionId = BitConverter.ToInt32(bytes, 0) & int.MaxValue;
		}
		var current = new TrackReference(track, setup.RtpChannel, setup.RtcpChannel);
		// Repeating SETUP for a track replaces its entry, which moves the track to the end of the
		// list and updates its channels.
		var existing = configuredTracks.Find(s => s.Track.TrackName == track.TrackName);
		if (existing != null)
			configuredTracks.Remove(existing);
		configuredTracks.Add(current);

		var response = setup.CreateReply(sessionId.Value, setup.RtpChannel, setup.RtcpChannel).Serialize();

		Logger.WriteDebug("Setup response: " + response);

		messageChannel.SendMessage(response);
	}

	public void HandleTeardown(string message)
	{
		var teardown = TeardownRequest.Parse(message);
		if (teardown == null) throw new RtspException("Can't parse Teardown command");
		if (!CheckIncomingSeq(teardown, ref lastCSeq))
			throw new RtspException("Can't parse Teardown command: Incorrect CSeq.");
		var response = teardown.CreateReply().Serialize();

		Logger.WriteDebug("Teardown response: " + response);
		messageChannel.SendMessage(response);
		// Tells the caller to end the session once the reply has been sent; this method never
		// returns normally.
		throw new RtspTeardownException();
	}

	public void HandlePlay(string message)
	{
		var play = RtspPlaySessionMessage.Parse(message);
		if (play == null)
			throw new RtspException("Can't parse Play command");
		if (!CheckIncomingSeq(play, ref lastCSeq))
			throw new RtspException("Can't parse Play command: Incorrect CSeq.");

		var source = sessionReader.OpenReader(play.Url, memoryManager);
		if (source == null) throw new RtspException("Can't parse Play command: Source not found.");

		if (!sessionId.HasValue || sessionId.Value != play.Session)
			throw new RtspException("Can't parse Play command: Incorrect Session.");

		if (currentSource == null || currentSource != source)
			throw new RtspException("Can't parse Play command: Incorrect source.");

		var configured = configuredTracks.Select(c => c.Track).ToList();

		using (var channel = sessionReader.CreateFrameReader(currentSource,
			new System.Collections.ObjectModel.ReadOnlyCollection<TrackReference>(configuredTracks),
			memoryManager))
		{
			var configuredData = new List<PlayResponse.RtpInfoEntry>();
			foreach (var track in configured)
			{
				// Reads a timestamp, then a sequence number, for each track from the frame reader
				// to fill the RTP-Info header.
				var timestamp = channel.ReadUIntField(track);
				var seq = channel.ReadUShortField(track);
				PlayResponse.RtpInfoEntry data = new PlayResponse.RtpInfoEntry(track, timestamp, seq);
				configuredData.Add(data);
			}
			var response = play.CreateResponse(configuredData).Serialize();

			Logger.WriteDebug("Play response: " + response);
			messageChannel.SendMessage(response);

			// Blocks until Dispose and then throws. The reply is therefore sent before streaming
			// starts, and the using block disposes the frame reader on exit.
			ReceiveFrames(channel);
		}
	}

	private void ReceiveFrames(IFrameDataReader reader)
	{
		Logger.WriteDebug("Start frames receiving");

		var lastTry = Environment.TickCount;

		while (!disposed)
		{
			// Each pass waits up to readTimeout for blocks and releases each one at once, so
			// frames are drained without being kept.
			using (var enumerable = reader.ReadReferencedBlocks(readTimeout))
			{
				foreach (IReferencedBytes referencedBytes in enumerable)
					handleManager.Release(referencedBytes);
				// About once a second, going by the helper's 1000 argument, the handle pool is
				// refreshed.
				if (Gardalor.Util.TimeHelper.IsTimeElapsed(ref lastTry, 1000.0))
					RefreshHandles();
			}
		}
		throw new RtspDisposedException("Disposed when Play");
	}

	/// <summary>
	/// When any handle references exist, acquires one handle from the memory manager and releases
	/// it straight away.
	/// </summary>
	private void RefreshHandles()
	{
		if (handleManager.GetReferenceCount() <= 0)
			return;
		using (handleManager.Acquire(memoryManager))
		{
		}
	}

	/// <summary>
	/// The first request may carry any CSeq; after that, each must be exactly one more than the
	/// last accepted. For example, after 3 only 4 passes, and a rejected value leaves lastSeq
	/// unchanged.
	/// </summary>
	private bool CheckIncomingSeq(RtspMessage message, ref int? lastSeq)
	{
		if (lastSeq.HasValue && message.CSeq != lastSeq.Value + 1)
			return false;

		lastSeq = message.CSeq;
		return true;
	}
}
