using System;
using System.Runtime.Serialization;
using System.Threading;
using Gardalor.Frames;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// A frame of a source (SrcId) with the frames it depends on, these first and the frame itself last. Each holder
	/// of the frame has a FrameRef of its own (GetCopy) and disposes it when done; the frames' bytes are given back
	/// when the last holder has.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class FrameRef : IDisposable, ISerializable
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

		/// <summary>
		/// A frame read back from the wire (a proxied channel's live stream, which ProxySubStream reads): each of its
		/// frames made anew from its coding, bytes, time and codec data; the copy holds its bytes on its own.
		/// </summary>
		protected FrameRef(SerializationInfo info, StreamingContext context)
			: this(ReadFrames(info), (Guid)info.GetValue("SrcId", typeof(Guid)), new Holders())
		{
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("SrcId", SrcId);
			info.AddValue("Count", FrameWithDepends.Length);
			for (var i = 0; i < FrameWithDepends.Length; i++)
			{
				var frame = FrameWithDepends[i];
				var data = frame.UndecodedRefData;
				var bytes = new byte[data == null ? 0 : data.Length];
				if (data != null)
					Buffer.BlockCopy(data.Buffer, data.Offset, bytes, 0, data.Length);
				info.AddValue("Format" + i, (int)frame.EncodingFormat);
				info.AddValue("Bytes" + i, bytes);
				info.AddValue("Time" + i, frame.TimeStamp);
				info.AddValue("Init" + i, frame.Frame.SpecInitData);
				info.AddValue("Dependencies" + i, frame.DependenciesCount);
			}
		}

		private static RawFrameWrapper[] ReadFrames(SerializationInfo info)
		{
			var frames = new RawFrameWrapper[info.GetInt32("Count")];
			for (var i = 0; i < frames.Length; i++)
			{
				var frame = RawFrameSerializer.CreateRawFrameFromFrameFormat((FrameEncodingFormats)info.GetInt32("Format" + i));
				frame.UndecodedRefData = new ByteArrayReference((byte[])info.GetValue("Bytes" + i, typeof(byte[])));
				frame.TimeStamp = info.GetDateTime("Time" + i);
				var init = (byte[])info.GetValue("Init" + i, typeof(byte[]));
				if (init != null)
					frame.SpecInitData = init;
				frames[i] = new RawFrameWrapper(frame) { DependenciesCount = info.GetInt32("Dependencies" + i) };
			}
			return frames;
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
