using System;
using System.IO;

/// <summary>
/// An object's index as the indexator plug-ins store it: a format (GetFormatId) and a body each index
/// type writes and reads itself. SerializeWithId puts the format id before the body, so a reader can
/// tell the type of a stored index.
/// </summary>
[Serializable]
[GardalorSerializable]
public abstract class AbstractIndex
{
	protected const int GuidSize = 16;

	public abstract Guid GetFormatId();

	public abstract bool IsEmpty();

	protected abstract bool TryDeserialize(byte[] serIndex);

	protected abstract byte[] Serialize();

	/// <summary>Reads a body that SerializeWithId wrote (the part after the format id).</summary>
	internal bool DeserializeBody(byte[] body)
	{
		return TryDeserialize(body);
	}

	/// <summary>
	/// Counts the example patterns of the search parameters this index matches; minResValueFor1Index
	/// receives the match value.
	/// </summary>
	public abstract int FindMatches(object indexatorSearchParams, ref double minResValueFor1Index);

	public abstract Gardalor.Analysis.PossibleClasses GetPossibleClass();

	/// <summary>
	/// The format id followed by the body; null when the index writes no body.
	/// </summary>
	public byte[] SerializeWithId()
	{
		byte[] body = Serialize();
		if (body == null)
			return null;
		using (MemoryStream ms = new MemoryStream(GuidSize + body.Length))
		{
			ms.Write(GetFormatId().ToByteArray(), 0, GuidSize);
			ms.Write(body, 0, body.Length);
			return ms.ToArray();
		}
	}
}
