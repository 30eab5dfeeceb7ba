/*
 * Members take implicit values from 0 to 4, with Default as 0.
 */
using Gardalor;

namespace Alrelin.ZalraRo.OpticalFlow.Logic
{
	public enum MeasureType
	{
		Default,
		Min,
		Max,
		Average,
		Euclid
	}
}
