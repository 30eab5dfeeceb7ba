/// <summary>
/// Byte-coded content block that serializes to bytes and deserializes from a buffer slice.
/// </summary>
public interface IContentWrapper
{
	byte ContentCode
	{
		get;
	}

	bool IsMatching(byte contentCode);

	byte[] Serialize();

	void Deserialize(byte[] buffer, int startWrapperIndex, int wrapperLength);
}
