/*
 * Read-only set of per-object attributes: a raw label, human colours and a float index, vehicle
 * colour, category and a float index, and a bounding box hash.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis;

namespace CommonTools.Algorithms.Tracking
{
	[GardalorSerializable]
	[Serializable]
	public class DetectionAndTrackingData : TrackerObjectData
	{
		/// <summary>
		/// hashCode is stored as BoundingBoxHash; the arrays are kept as passed, not copied, so
		/// later changes by the caller show through.
		/// </summary>
		public DetectionAndTrackingData(string rawLabel, int hashCode, IReadOnlyList<ObjectColor> humanColors, float[] humanIndex, ObjectColor vehicleColor, VehicleCategories vehicleCategory, float[] vehicleIndex)
		{
			RawLabel = rawLabel;
			HumanColors = humanColors;
			HumanIndex = humanIndex;
			VehicleColor = vehicleColor;
			VehicleCategory = vehicleCategory;
			VehicleIndex = vehicleIndex;
			BoundingBoxHash = hashCode;
		}

		public string RawLabel { get; }

		public IReadOnlyList<ObjectColor> HumanColors { get; }

		public float[] HumanIndex { get; }

		public ObjectColor VehicleColor { get; }

		public VehicleCategories VehicleCategory { get; }

		public float[] VehicleIndex { get; }

		public int BoundingBoxHash { get; }
	}
}
