/*
 * Virtual PTZ parameters. The two setters clamp Theta to [-5, 90] and Zoom to [0.1, 0.6], and hold
 * Theta + 30 × Zoom at most 90. Direct field writes skip these checks.
 */
using System;
using System.Collections.Generic;

namespace FishEye
{
	[Serializable, GardalorSerializable]
	public class VirtualPtzSettings : BaseDewarpParams
	{
		private const double MaxTheta = 90;
		private const double MinTheta = -5;
		private const double ThetaNorm = 30;
		private const double MinZoom = 0.1;
		private const double MaxZoom = 0.6;

		public double IncorrectTheta
		{
			get { return Theta; }
			set
			{
				// A value that would break the limit is ignored, not clamped; with Zoom 0.4 the
				// cap is 78, so 80 leaves Theta as it was.
				if (value + ThetaNorm * Zoom > MaxTheta)
					return;
				Theta = SetVal (value, MinTheta, MaxTheta);
			}
		}

		public double IncorrectZoom
		{
			get { return Zoom; }
			set
			{
				Zoom = SetVal (value, MinZoom, MaxZoom);

				// Instead of refusing, a larger zoom pulls Theta down; Theta 75 with Zoom set to
				// 0.6 gives (90 - 75) / 30 = 0.5 < 0.6, so Theta becomes 72.
				if (Zoom > (MaxTheta - Theta) / ThetaNorm)
					Theta = MaxTheta - ThetaNorm * Zoom;
			}
		}

		public static VirtualPtzSettings DefaultSettings ()
		{
			return new VirtualPtzSettings ()
			{
				Theta	= 45,
				Zoom	= 0.4,
				Phi		= FishEyeSettings.DefaultSettings ().Angle0,
				Radius	= FishEyeSettings.DefaultSettings ().FishEyeRadius,
				Center	= FishEyeSettings.DefaultSettings ().ViewCenter,
				CameraPosition = FishEyeSettings.DefaultSettings().CameraPosition
			};
		}

		/// <summary>
		/// NaN fails both comparisons and is returned unchanged.
		/// </summary>
		private static double SetVal (double proposalVal, double minVal, double maxVal)
		{
			if (proposalVal > maxVal) return maxVal;
			if (proposalVal < minVal) return minVal;

			return proposalVal;
		}

		public override object Clone ()
		{
			return new VirtualPtzSettings ()
			{
				Center			= Center,
				Phi				= Phi,
				Radius			= Radius,
				Theta			= Theta,
				Zoom			= Zoom,
				CameraPosition	= CameraPosition
			};
		}

		public override List<FishEyeCameraPosition> AppropriatePositions
		{
			get
			{
				return new List<FishEyeCameraPosition> () { FishEyeCameraPosition.Ceiling, FishEyeCameraPosition.Floor };
			}
		}
	}
}
