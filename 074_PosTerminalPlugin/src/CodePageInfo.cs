/// <summary>
/// Immutable pairing of a code page number with its encoding name.
/// </summary>
internal class CodePageInfo
{
	public CodePageInfo(int codepage, string encodingName)
	{
		Code = codepage;
		EncodingName = encodingName;
	}

	public int Code { get; }

	public string EncodingName { get; }
}
