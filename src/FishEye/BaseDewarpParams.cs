/*
 * Shared dewarp parameters for every view mode, with conversion to DewarpParams and defaults
 * filled in after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace FishEye
{
	[Serializable, GardalorSerializable]
	public abstract class BaseDewarpParams : ICloneable
	{
		[OptionalField] public double Theta;
		[OptionalField] public double Phi;
		[OptionalField] public double Zoom;
		[OptionalField] public double Radius;
		[OptionalField] public Point Center;
		[OptionalField] public FishEyeCameraPosition CameraPosition;

		public abstract object Clone ();
		public abstract List<FishEyeCameraPosition> AppropriatePositions { get; }

		/// <summary>
		/// The mapping is not by name: Phi goes to CenterY, Radius to PanAngle, Theta to CenterX,
		/// Center.X to TiltAngle and Center.Y to Rotation.
		/// </summary>
		public DewarpParams GetDewarpParams ()
		{
			return new DewarpParams ()
			{
				CenterY = Phi,
				PanAngle = Radius,
				CenterX = Theta,
				Zoom = Zoom,
				TiltAngle = Center.X,
				Rotation = Center.Y,
				CameraPosition = CameraPosition
			};
		}
		/// <summary>
		/// Any field read back as exactly zero is treated as missing, so in every subclass a stored
		/// Theta of 0 becomes 45 and a Zoom of 0 becomes 0.4.
		/// </summary>
		[OnDeserialized]
		void OnDeserializedMethod (StreamingContext context)
		{
			if (Center == new Point (0, 0))
				Center = FishEyeSettings.DefaultSettings ().ViewCenter;

			if (Zoom == 0)
				Zoom = VirtualPtzSettings.DefaultSettings ().Zoom;

			if (Theta == 0)
				Theta = VirtualPtzSettings.DefaultSettings ().Theta;

			if (Phi == 0)
				Phi = FishEyeSettings.DefaultSettings ().Angle0;

			if (Radius == 0)
				Radius = FishEyeSettings.DefaultSettings ().FishEyeRadius;
		}
	}
}
