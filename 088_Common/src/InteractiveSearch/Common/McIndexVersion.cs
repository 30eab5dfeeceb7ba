namespace InteractiveSearch.Common
{
	/// <summary>
	/// These values are not contiguous. Value 1 is not defined.
	/// </summary>
	enum McIndexVersion
	{
		VerOld = 0,
		NnIndex = 2
	}
}
