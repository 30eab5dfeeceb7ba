/*
 * Car variant of the object index. It reports the car class and passes both distance calls to one
 * static comparator shared by all instances. The Guid attribute gives the type GUID that
 * ObjectIndex writes before serialized data and checks when recreating an index from bytes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Gardalor.Analysis.ObjectIndexing
{
	/// <summary>
	/// Описание класса Машина
	/// </summary>
	[Serializable]
	[Guid("4F5D0D75-631D-4465-9221-21B19476DCCE")]
	public class CarIndex : ObjectIndex
	{
		/// <summary>
		/// COUNT is not a part; its value 2 sizes the comparator.
		/// </summary>
		public enum CarParts : byte
		{
			Unknown = 0x00,
			Body = 0x01,
			COUNT = 0x02
		}

		private const PossibleClasses CarClass = PossibleClasses.CAR;

		private static readonly CarPartScores Comparator = new CarPartScores((int)CarParts.COUNT);

		#region SerializedFields

		#endregion // SerializedFields

		#region UnSerializedFields



		#endregion // UnSerializedFields

		public override PossibleClasses ClassKind { get { return CarClass; } }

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
