/*
 * Holds a channel's tracking configuration: alert zones, minimum and maximum object rectangles, a
 * ZoneBase and an advanced-tracking flag, all set once by the constructor. GetDefaultSettings
 * builds the defaults, ConvertFromOldSettings maps older TrackerNS ChannelSettings, and
 * GetDetectionAndTrackingOptions turns the flag into detection options.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Gardalor.Analysis.TrackerNS;
using CommonTools.Algorithms.Tracking;
using CommonTools.DetectionAndTracking;
using GUISDK;
using Gardalor.Analysis.VideoAnalysts;

namespace Tracking.Common
{
	[GardalorSerializable]
	[Serializable]
	public class TrackingChannelSettings : IChannelSettings
	{
		readonly Rect _minObjectSize;

		readonly Rect _maxObjectSize;

		readonly List<TrackingAlertZone> _alertList;

		readonly ZoneBase _zone;
		
		readonly bool _useAdvancedTracking;

		public TrackingChannelSettings(List<TrackingAlertZone> alertList,
			Rect minObjectSize, Rect maxObjectSize, ZoneBase zone,
			bool useAdvancedTracking)
		{
			// The list is stored by reference, so later changes to the caller's list, or to the
			// list that Alerts returns, also change these settings.
			_alertList = alertList;
			_minObjectSize = minObjectSize;
			_maxObjectSize = maxObjectSize;
			_zone = zone;
			_useAdvancedTracking = useAdvancedTracking;
		}

		public static TrackingChannelSettings GetDefaultSettings()
		{
			// The defaults hold a single line-intersection zone built with that zone's own
			// defaults.
			var list = new List<TrackingAlertZone> { new TrackingAlertZone(AlertZoneType.LineIntersection) };

			var minObjectSize = new Rect(0.1f, 0.1f, 0.05f, 0.05f);
			var maxObjectSize = new Rect(0.2f, 0.2f, 0.7f, 0.7f);
			var zone = new ZoneBase(40, 30);

			return new TrackingChannelSettings(list, minObjectSize, maxObjectSize, zone, true);
		}

		public static TrackingChannelSettings ConvertFromOldSettings(ChannelSettings oldSettings)
		{
			// These values match the defaults and are not taken from oldSettings.
			var minObjectSize = new Rect(0.1f, 0.1f, 0.05f, 0.05f);
			var maxObjectSize = new Rect(0.2f, 0.2f, 0.7f, 0.7f);
			var zone = new ZoneBase(40, 30);

			var list =
				new List<TrackingAlertZone>();
			foreach (AlertSettings settings in oldSettings.Alerts)
			{
				// The enum casts keep the numeric value, so old and new members must share the
				// same numbers; Time is cast to int.
				var type = (AlertZoneType) settings.AlertType;
				var direction = (AlertZoneDirection) settings.Direction;
				// ProcessorGuid becomes the new zone's ID.
				list.Add(new TrackingAlertZone(
					settings.ProcessorGuid, settings.Name, type, settings.Points, direction,
					(int)settings.Time, settings.DetectionClasses, (DetectionSubClasses)settings.DetectionSubClasses));
			}

			return new TrackingChannelSettings(list, minObjectSize, maxObjectSize, zone, oldSettings.UseAdvancedTracking);
		}

		public List<TrackingAlertZone> Alerts { get { return _alertList; } }

		public Rect MinObjectSize { get { return _minObjectSize; } }

		public Rect MaxObjectSize { get { return _maxObjectSize; } }

		public ZoneBase Zone { get { return _zone; } }

		public bool UseAdvancedTracking { get { return _useAdvancedTracking; } }

		public DetectionAndTrackingOptions GetDetectionAndTrackingOptions
		{
			get
			{
				// Serial and StaticRemover are always on. With UseAdvancedTracking true the result
				// is Serial|StaticRemover|AdvancedWithDetectors; otherwise it is
				// Serial|StaticRemover|AverageBackground|Simple.
				var dtOptions = DetectionAndTrackingOptions.Serial | DetectionAndTrackingOptions.StaticRemover;
				if (UseAdvancedTracking)
				{
					dtOptions |= DetectionAndTrackingOptions.AdvancedWithDetectors;
				}
				else
				{
					dtOptions |= (DetectionAndTrackingOptions.AverageBackground | DetectionAndTrackingOptions.Simple); 
				}

				return dtOptions;
			}
		}
	}
}
