using System;

namespace Gardalor.Analysis
{
	/// <summary>
	/// Class of an indexed object. Unknown (-1) stands for "no class" and, in a search's list of
	/// classes, for "any class".
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public enum PossibleClasses
	{
		Unknown = -1,
		// Person, Vehicle and 2 (a head) in 107's ClassTable order: it registers kinds 0-2 with the human, car and head factories.
		Person = 0,
		Vehicle = 1,
		Empty = 3,
		Misc = 4,
		Any = Unknown,
		Undefined = Unknown,
		NONE = Unknown,
		HUMAN = Person,
		Human = Person,
		CAR = Vehicle,
		Car = Vehicle
	}
}
