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
		RoomVertical
	}
}
