/*
 * Holds the client-side view state: the active mode, joystick visibility and one parameter set per
 * view mode. Every construction path and deserialization ends with all five parameter sets
 * non-null, so callers need not check them. Deserialization also moves values from the obsolete
 * wrapper fields into the private mode and visibility fields. Clone copies each parameter set,
 * giving an independent snapshot.
 */
using System;
using System.Runtime.Serialization;
using Gardalor.GUI;
using FishEye.Client.Visualisator.VisualisatorSettings;

namespace FishEye
{
	[Serializable]
    [GardalorSerializable]
	internal class FishEyeVisualisatorSettings : ICloneable
	{
		/// <summary>
		/// This field is kept only to read old stored data; OnDeserializedMethod moves its value
		/// into _mode and clears it.
		/// </summary>
		[OptionalField] [Obsolete] public ParameterWithChangeHandler<FishEyeVisMode> VisMode;
		[OptionalField] public VirtualPtzSettings PtzSettings;
		[OptionalField] public DoublePanoramaSettings PanoramaSettings;
		[OptionalField] public QuadViewSettings QuadSettings;
		[OptionalField] public WallPtzSettings WallPtzSettings;
		[OptionalField] public WallPanoramaSettings WallPanoramaSettings;
		[OptionalField] [Obsolete] public ParameterWithChangeHandler<bool> JoysticsVisibility;

		[OptionalField] private FishEyeVisMode _mode;
		[OptionalField] private bool _isJoysticsVisible;

		public FishEyeVisMode Mode
		{
			get { return _mode; }
			set { _mode = value; }
		}

		public bool IsJoysticsVisible
		{
			get { return _isJoysticsVisible; }
			set { _isJoysticsVisible = value; }
		}

		/// <summary>
		/// Starts from defaults, then copies radius, angle, center and camera position from the
		/// server config into four sets. WallPanoramaSettings keeps its own defaults, including the
		/// Wall position, and a null config leaves all defaults.
		/// </summary>
		public FishEyeVisualisatorSettings (FishEyeSettings serverConfig)
			: this ()
		{
			if (serverConfig != null)
			{
				PtzSettings.Radius			= serverConfig.FishEyeRadius;
				PtzSettings.Phi				= serverConfig.Angle0;
				PtzSettings.Center			= serverConfig.ViewCenter;
				PtzSettings.CameraPosition	= serverConfig.CameraPosition;

				PanoramaSettings.Radius			= serverConfig.FishEyeRadius;
				PanoramaSettings.Phi			= serverConfig.Angle0;
				PanoramaSettings.Center			= serverConfig.ViewCenter;
				PanoramaSettings.CameraPosition = serverConfig.CameraPosition;

				QuadSettings.Radius				= serverConfig.FishEyeRadius;
				QuadSettings.Phi				= serverConfig.Angle0;
				QuadSettings.Center				= serverConfig.ViewCenter;
				QuadSettings.CameraPosition		= serverConfig.CameraPosition;

				WallPtzSettings.Radius			= serverConfig.FishEyeRadius;
				WallPtzSettings.Phi				= serverConfig.Angle0;
				WallPtzSettings.Center			= serverConfig.ViewCenter;
				WallPtzSettings.CameraPosition	= serverConfig.CameraPosition;
			}
		}

		public static FishEyeVisualisatorSettings DefaultSettings ()
		{
			return new FishEyeVisualisatorSettings ();
		}

		private FishEyeVisualisatorSettings ()
		{
			ReInitIfNull ();
		}

		[OnDeserialized]
		void OnDeserializedMethod (StreamingContext context)
		{
			// Migration runs before ReInitIfNull, and once cleared the old fields stay null, so
			// later code reads only Mode and IsJoysticsVisible.
			if (VisMode != null)
			{
				Mode = VisMode.GetValue ();
				VisMode = null;
			}
			if (JoysticsVisibility != null)
			{
				IsJoysticsVisible = JoysticsVisibility.GetValue ();
				JoysticsVisibility = null;
			}
			
			ReInitIfNull ();
		}

		/// <summary>
		/// Only missing sets are filled, so values read from storage are kept.
		/// </summary>
		private void ReInitIfNull ()
		{
			if (PtzSettings == null)
				PtzSettings = VirtualPtzSettings.DefaultSettings ();

			if (PanoramaSettings == null)
				PanoramaSettings = DoublePanoramaSettings.DefaultSettings ();

			if (QuadSettings == null)
				QuadSettings = QuadViewSettings.DefaultSettings ();

			if (WallPtzSettings == null)
			    WallPtzSettings = WallPtzSettings.DefaultSettings ();

            if (WallPanoramaSettings == null)
                WallPanoramaSettings = WallPanoramaSettings.DefaultSettings();
		}

		public object Clone ()
		{
			// The private constructor builds defaults first, and the initializer then replaces
			// them with clones of this object's sets.
			return new FishEyeVisualisatorSettings ()
			{
				Mode					= Mode,
				IsJoysticsVisible		= IsJoysticsVisible,
				PtzSettings				= (VirtualPtzSettings)PtzSettings.Clone (),
				PanoramaSettings		= (DoublePanoramaSettings)PanoramaSettings.Clone (),
                QuadSettings			= (QuadViewSettings)QuadSettings.Clone(),
                WallPtzSettings			= (WallPtzSettings)WallPtzSettings.Clone(),
                WallPanoramaSettings	= (WallPanoramaSettings)WallPanoramaSettings.Clone()
			};
		}
	}
}
