/*
 * Describes one alert zone with an id, a display name, a type, a list of points and a direction.
 * The JSON constructor restores all five values as given, while the type-only constructor creates
 * a fresh id, a default shape inside the unit square and DirectionOne. Display names come from
 * localized tracker strings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using static Localization.Strings.Common.Tracker;
using Newtonsoft.Json;

namespace CommonTools.Algorithms.Tracking
{
	[GardalorSerializable]
	[Serializable]
	public class AlertZone
	{
		private Guid _zoneId;

		private string _name;

		private AlertZoneType _type;

		private List<Point> _points;

		private AlertZoneDirection _direction;

		[JsonConstructor]
		public AlertZone(Guid zoneId, string name, AlertZoneType type, List<Point> points, AlertZoneDirection direction)
		{
			this._zoneId = zoneId;
			this._name = name;
			this._type = type;
			this._points = points;
			this._direction = direction;
		}

		/// <summary>
		/// LineIntersection gets a diagonal segment from (0.25, 0.25) to (0.75, 0.75),
		/// LongTimeZoneMoving the centred half-size square, and any other type, FullArea included,
		/// the whole unit square.
		/// </summary>
		public AlertZone(AlertZoneType type)
		{
			_zoneId = Guid.NewGuid();
			_type = type;
			switch (type)
			{
			case AlertZoneType.LineIntersection:
				InitLineIntersection();
				break;
			case AlertZoneType.LongTimeZoneMoving:
				InitLongTimeZoneMoving();
				break;
			default:
				InitMovingZone();
				break;
			}
			_direction = AlertZoneDirection.DirectionOne;
		}

		public Guid ZoneId => _zoneId;

		public string Name => _name;

		public AlertZoneType Type => _type;

		/// <summary>
		/// Returns the stored list itself, so changes made through it alter the zone.
		/// </summary>
		public List<Point> Points => _points;

		public AlertZoneDirection Direction => _direction;

		/// <summary>
		/// True only for MovingInZone and LongTimeZoneMoving; LineIntersection and FullArea give
		/// false.
		/// </summary>
		public bool IsZoneAlert
		{
			get
			{
				if (_type != AlertZoneType.MovingInZone)
				{
					return _type == AlertZoneType.LongTimeZoneMoving;
				}
				return true;
			}
		}

		private void InitMovingZone()
		{
			_name = TrackerUtils.DescriptionMovingInZone;
			_points = new List<Point>
			{
				new Point(0.0, 0.0),
				new Point(1.0, 0.0),
				new Point(1.0, 1.0),
				new Point(0.0, 1.0)
			};
		}

		private void InitLineIntersection()
		{
			_name = TrackerUtils.AlertTypeLineIntersection;
			_points = new List<Point>
			{
				new Point(0.25, 0.25),
				new Point(0.75, 0.75)
			};
		}

		private void InitLongTimeZoneMoving()
		{
			_name = TrackerUtils.DescriptionLongTimeZoneMoving;
			_points = new List<Point>
			{
				new Point(0.25, 0.25),
				new Point(0.75, 0.25),
				new Point(0.75, 0.75),
				new Point(0.25, 0.75)
			};
		}
	}
}
