namespace InteractiveSearch.Common
{
	/// <summary>
	/// These values are not contiguous. Value 1 is not defined.
	/// </summary>
	enum McIndexVersion
	{
		VerOld = 0,
		NnIndex = 2,
		// McIndex's names: the format without an object index, and the newest it writes.
		Old = VerOld,
		Latest = NnIndex
	}
}
