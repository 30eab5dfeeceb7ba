/*
 * This base search command records an object class and a pixel block given by width, height, bytes
 * and stride, all fixed at construction.
 */
using System;
using Gardalor.Analysis;
using Gardalor.Commands.CommandAttributes;

namespace CommonTools.Indexing
{
	[Serializable]
	[NeedVideoAnalyticsServer]
    [GardalorSerializable]
    public class FindObjectsCommand
	{
		public PossibleClasses ObjectType { get; }
		public int BlockWidth { get; }
		public int BlockHeight { get; }
		public byte[] BlockBytes { get; }
		public int BlockStride { get; }

		public FindObjectsCommand(PossibleClasses objectType, int blockWidth, int blockHeight, byte[] blockBytes, int blockStride)
		{
			ObjectType = objectType;
			BlockWidth = blockWidth;
			BlockHeight = blockHeight;
			// The property stores the caller's array reference without copying it.
			BlockBytes = blockBytes;
			BlockStride = blockStride;
		}
	}
}
