namespace CommonTools.Indexing
{
	/// <summary>
	/// Camera placement presets.
	/// </summary>
	public enum CamerasPositions
	{
		StreetHorizontal,
		StreetVertical,
		BigRoomHorizontal,
		SmallRoomHorizontal,
		RoomVertical,
		/// <summary>Cameras whose views overlap (the default of the analysis' cascade settings).</summary>
		Overlapping
	}
}
