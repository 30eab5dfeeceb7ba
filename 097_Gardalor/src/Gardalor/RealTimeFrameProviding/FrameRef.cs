using System;
using System.Threading;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// A frame of a source (SrcId) with the frames it depends on, these first and the frame itself last. Each holder
	/// of the frame has a FrameRef of its own (GetCopy) and disposes it when done; the frames' bytes are given back
	/// when the last holder has.
	/// </summary>
	public class FrameRef : IDisposable
	{
		private readonly Holders _holders;
		private int _disposed;

		public FrameRef(RawFrameWrapper[] frameWithDepends, Guid srcId)
			: this(frameWithDepends, srcId, new Holders())
		{
			if (frameWithDepends == null) throw new ArgumentNullException(nameof(frameWithDepends));
			if (frameWithDepends.Length == 0) throw new ArgumentException("A frame reference holds at least one frame.", nameof(frameWithDepends));
		}

		public FrameRef(RawFrameWrapper frame, Guid srcId)
			: this(new[] { frame ?? throw new ArgumentNullException(nameof(frame)) }, srcId)
		{
		}

		private FrameRef(RawFrameWrapper[] frameWithDepends, Guid srcId, Holders holders)
		{
			FrameWithDepends = frameWithDepends;
			SrcId = srcId;
			_holders = holders;
		}

		public RawFrameWrapper[] FrameWithDepends { get; }

		public Guid SrcId { get; }

		/// <summary>
		/// The frame itself (the last of FrameWithDepends).
		/// </summary>
		public RawFrameWrapper FrameWrapper => FrameWithDepends[FrameWithDepends.Length - 1];

		public FrameRef GetCopy()
		{
			Interlocked.Increment(ref _holders.Count);
			return new FrameRef(FrameWithDepends, SrcId, _holders);
		}

		public void Dispose()
		{
			if (Interlocked.Exchange(ref _disposed, 1) != 0)
				return;
			if (Interlocked.Decrement(ref _holders.Count) != 0)
				return;
			foreach (var frame in FrameWithDepends)
				frame.UndecodedRefData?.Dispose();
		}

		private sealed class Holders
		{
			public int Count = 1;
		}
	}
}
