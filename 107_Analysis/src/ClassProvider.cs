using System.Collections.Generic;
using CommonTools.Indexing;
using Gardalor.Analysis;

/// <summary>
/// The object classes the classifiers may report for a camera placement: a camera in a room sees only people,
/// any other people and vehicles.
/// </summary>
public static class ClassProvider
{
	public static List<PossibleClasses> GetClasses(CamerasPositions position)
	{
		List<PossibleClasses> classes = new List<PossibleClasses> { PossibleClasses.Person };
		if (position != CamerasPositions.BigRoomHorizontal && position != CamerasPositions.SmallRoomHorizontal
			&& position != CamerasPositions.RoomVertical)
			classes.Add(PossibleClasses.Vehicle);
		return classes;
	}
}
