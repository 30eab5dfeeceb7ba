using System;

public class StreamKey
{
	/// <summary>
	/// Setters are private because a key that changed inside the dictionary could no longer be
	/// found.
	/// </summary>
	public Guid Id { get; private set; }
	public Gardalor.StreamTypes StreamType { get; private set; }

	public StreamKey(Guid guid, Gardalor.StreamTypes type)
	{
		Id = guid;
		StreamType = type;
	}

	public override bool Equals(object obj)
	{
		StreamKey otherItem = obj as StreamKey;
		if ((object)otherItem == null)
		{
			return false;
		}
		
		if (Id.Equals(otherItem.Id))
		{
			// The stream type is compared as well, so keys of the same id but another stream type never match
			return StreamType.Equals(otherItem.StreamType);
		}

		return false;
	}
	public override int GetHashCode()
	{
		// Equal keys always give equal hashes, as dictionary lookup requires.
		return Id.GetHashCode() ^ StreamType.GetHashCode();
	}
	public static bool operator ==(StreamKey a, StreamKey b)
	{
		// Two null operands are equal; a single null operand makes the result false.
		if ((object)a == null || (object)b == null)
		{
			return (object)a == (object)b;
		}
		return a.Equals(b);
	}
	public static bool operator !=(StreamKey a, StreamKey b)
	{
		return !(a == b);
	}
}
