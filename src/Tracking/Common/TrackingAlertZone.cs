/*
 * Extends an alert zone with a time value and the detection classes and subclasses it applies to,
 * all fixed at construction. One constructor takes only a zone type and fills in defaults. The
 * other constructor takes every value, including the base zone fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Analysis.VideoAnalysts;
using CommonTools.Algorithms.Tracking;
using Newtonsoft.Json;

namespace Tracking.Common
{
	[GardalorSerializable]
	[Serializable]
	public class TrackingAlertZone : AlertZone
	{
		readonly int _time;

		readonly DetectionClasses _detectionClasses;

		readonly DetectionSubClasses _detectionSubClasses;

		public TrackingAlertZone(AlertZoneType type) : base(type)
		{
			// The defaults are a time of 30, the classes Human and Vehicle, and five subclasses
			// from Human through Truck.
			_time = 30;
			_detectionClasses = DetectionClasses.Human | DetectionClasses.Vehicle;
			_detectionSubClasses = DetectionSubClasses.Human | DetectionSubClasses.TwoWheeledVehicle
			                       | DetectionSubClasses.Car | DetectionSubClasses.Van | DetectionSubClasses.Truck;
		}

		/// <summary>
		/// Json.NET uses this constructor when deserializing and matches its parameters to the JSON
		/// property names.
		/// </summary>
		[JsonConstructor]
		public TrackingAlertZone(Guid zoneId, string name, AlertZoneType type, List<Point> points, AlertZoneDirection direction,
			int time, DetectionClasses detectionClasses, DetectionSubClasses detectionSubClasses)
			: base(zoneId, name, type, points, direction)
		{
			_time = time;
			_detectionClasses = detectionClasses;
			_detectionSubClasses = detectionSubClasses;
		}

		public int Time { get { return _time; } }

		public DetectionClasses DetectionClasses { get { return _detectionClasses; } }

		public DetectionSubClasses DetectionSubClasses { get { return _detectionSubClasses; } }
	}
}
