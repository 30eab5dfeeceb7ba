using System;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// Which frame of which sequence: a source numbers its frames NumInSeq = 0, 1, 2 ... within a sequence SeqId, and
	/// starts a new sequence (a new SeqId) where the numbering breaks. Two ids are equal when both parts are.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public struct FrameId : IEquatable<FrameId>
	{
		public static readonly FrameId Empty = new FrameId();

		public Guid SeqId;
		public long NumInSeq;

		public bool Equals(FrameId other)
		{
			return SeqId == other.SeqId && NumInSeq == other.NumInSeq;
		}

		public override bool Equals(object obj)
		{
			return obj is FrameId && Equals((FrameId)obj);
		}

		public override int GetHashCode()
		{
			return SeqId.GetHashCode() ^ NumInSeq.GetHashCode();
		}

		public static bool operator ==(FrameId left, FrameId right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(FrameId left, FrameId right)
		{
			return !left.Equals(right);
		}

		public override string ToString()
		{
			return SeqId + ":" + NumInSeq;
		}
	}
}
