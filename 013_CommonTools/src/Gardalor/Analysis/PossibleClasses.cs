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
		Empty = 0,
		Person = 1,
		Vehicle = 2,
		Misc = 3,
		Any = Unknown,
		Undefined = Unknown,
		NONE = Unknown,
		HUMAN = Person,
		Human = Person,
		CAR = Vehicle,
		Car = Vehicle
	}
}
