/*
 * This class adds nothing to its base, and all five arguments pass straight through. It is not
 * marked NeedVideoAnalyticsServer itself.
 */
using System;
using Gardalor.Analysis;
using Gardalor.Commands.CommandAttributes;

namespace CommonTools.Indexing
{
	[Serializable]
    [GardalorSerializable]
		public class FindPatternObjectCommand : FindObjectsCommand
	{
		public FindPatternObjectCommand(PossibleClasses objectType, int blockWidth, int blockHeight, byte[] blockBytes, int blockStride)
			: base(objectType, blockWidth, blockHeight, blockBytes, blockStride)
		{
		}
	}
}
