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

		/// <summary>The 24 bytes the archive stores: SeqId's 16, then NumInSeq's 8.</summary>
		public byte[] ToByteArray()
		{
			var bytes = new byte[24];
			Buffer.BlockCopy(SeqId.ToByteArray(), 0, bytes, 0, 16);
			Buffer.BlockCopy(BitConverter.GetBytes(NumInSeq), 0, bytes, 16, 8);
			return bytes;
		}

		public void FromByteArray(byte[] buffer, int offset)
		{
			var guid = new byte[16];
			Buffer.BlockCopy(buffer, offset, guid, 0, 16);
			SeqId = new Guid(guid);
			NumInSeq = BitConverter.ToInt64(buffer, offset + 16);
		}

		public override string ToString()
		{
			return SeqId + ":" + NumInSeq;
		}
	}
}
