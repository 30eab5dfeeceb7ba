/*
 * Human variant of the object index. It reports the human class and passes both distance calls to
 * one static comparator shared by all instances. The Guid attribute supplies the type GUID that
 * ObjectIndex writes ahead of serialized data and matches when rebuilding an index.
 */
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Gardalor.Analysis.ObjectIndexing
{
	/// <summary>
	/// Описание класса Человек
	/// </summary>
	[Serializable]
	[Guid("A101C425-E61D-4B58-B575-184D9796EE1E")]
	public class HumanIndex : ObjectIndex
	{
		/// <summary>
		/// The drawing helpers compare these byte values with ClusterId, and COUNT (4) sizes the
		/// comparator.
		/// </summary>
		public enum HumanParts : byte
		{
			Unknown = 0x00,
			Head = 0x01,
			Torso = 0x02,
			Legs = 0x03,
			COUNT = 0x04
		}

		private const PossibleClasses HumanClass = PossibleClasses.HUMAN;

		private static readonly HumanPartScores Comparator = new HumanPartScores((int)HumanParts.COUNT);
		#region SerializedFields

		#endregion // SerializedFields

		#region UnSerializedFields



		#endregion // UnSerializedFields

		public override PossibleClasses ClassKind { get { return HumanClass; } }

		public override double ComputeDistance(ObjectIndex patternObj, FeatureVectors tmpBuffers, ComparisonOptions compPar)
		{
			return Comparator.ComputeCost(this, patternObj, tmpBuffers, compPar);
		}

		public override double ComputeListDistance(List<AbstractIndex> patternList, FeatureVectors tmpBuffers, ComparisonOptions compPar)
		{
			return Comparator.ComputeMinCost(this, patternList, tmpBuffers, compPar);
		}
	}
}
