namespace CommonTools.Indexing
{
	public enum SearchFilterType
	{
		/// <summary>
		/// FirstFilter and LastFilter bound the range of real filter values.
		/// </summary>
		FirstFilter,
		Humans,
		Vehicles,
		Misc,
		Motion,
		Position,
		LineCross,
		Faces,
		// The plate filter of 091's unified search (AutoSearchFilterBase, AutoSearchLogic).
		AutoPlate,
		LastFilter
	}
}
