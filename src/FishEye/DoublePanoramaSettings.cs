/*
 * Dewarp parameters for the double-panorama mode, with server-derived defaults, a field-by-field
 * copy and the camera positions it supports.
 */
using System;
using System.Collections.Generic;

namespace FishEye
{
	[Serializable, GardalorSerializable]
	public class DoublePanoramaSettings : BaseDewarpParams
	{
		public static DoublePanoramaSettings DefaultSettings ()
		{
			// Theta and Zoom stay 0 here; zeros are swapped for defaults only when an instance is
			// deserialized.
			return new DoublePanoramaSettings ()
			{
				Phi		= FishEyeSettings.DefaultSettings ().Angle0,
				Radius	= FishEyeSettings.DefaultSettings ().FishEyeRadius,
				Center	= FishEyeSettings.DefaultSettings ().ViewCenter,
				CameraPosition = FishEyeSettings.DefaultSettings().CameraPosition
			};
		}

		public override object Clone ()
		{
			return new DoublePanoramaSettings ()
			{
				Center = Center,
				Phi = Phi,
				Radius = Radius,
				Theta = Theta,
				Zoom = Zoom,
				CameraPosition = CameraPosition
			};
		}

		public override List<FishEyeCameraPosition> AppropriatePositions
		{
			get
			{
				// A new list is built on each call, so callers may change it freely.
				return new List<FishEyeCameraPosition> () { FishEyeCameraPosition.Ceiling, FishEyeCameraPosition.Floor };
			}
		}
	}
}
