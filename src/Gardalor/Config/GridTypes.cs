namespace Gardalor.Config
{
	/// <summary>
	/// The grid a map (view profile) lays its channels in; with none chosen (Unknown) a new profile is 3 by 3.
	/// </summary>
	public enum GridTypes
	{
		Unknown,
		Grid3x3
	}

	public static class GridTypesHelper
	{
		/// <summary>How many cells the grid has (the channels' indices are 0 to the capacity - 1).</summary>
		public static int TypeCapacity(GridTypes gridType)
		{
			switch (gridType)
			{
				case GridTypes.Grid3x3:
					return 9;
				default:
					return 0;
			}
		}
	}
}
