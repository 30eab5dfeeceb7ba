/*
 * Names slots for position and color values and for shape values; each COUNT equals the number of
 * slots before it.
 */
namespace Gardalor.Analysis.ObjectIndexing
{
	public enum DistributedColorValue : int
	{
		X = 0,
		Y = 1,
		R = 2,
		G = 3,
		B = 4,
		COUNT = 5,
	}

	public enum DistributedValue : int
	{
		Height = 0,
		Width = 1,
		MiddleX = 2,
		MaxY = 3,
		COUNT = 4,
	}
}
