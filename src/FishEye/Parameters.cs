/*
 * Serializable dewarping parameters for three view modes, plus visualiser settings that hold one
 * parameter set per mode. The base class packs theta, phi, zoom, radius and centre into
 * DewarpParams coefficients. After deserialization it replaces every zero value with a default.
 * VirtualPtzSettings clamps zoom and theta through its setters and ties the two together.
 * FishEyeVisualisatorSettings moves obsolete wrapper fields into plain ones on load and fills in
 * any missing parameter set.
 */
using System;
using System.Windows;
using System.Runtime.Serialization;

namespace FishEye
{
	[Serializable]
	public abstract class BaseDewarpParams : ICloneable
	{
		/// <summary>
		/// Streams without this field still load, leaving 0, which OnDeserializedMethod then
		/// replaces.
		/// </summary>
		[OptionalField]
		public double Theta = 0;

		[OptionalField]
		public double Phi = 0;

		[OptionalField]
		public double Zoom = 0;

		[OptionalField]
		public double Radius = 0;

		[OptionalField]
		public Point Center = new Point(0, 0);

		public abstract object Clone();

		/// <summary>
		/// Theta maps to Coefficient1, Phi to 2, Zoom to 3, Radius to 4, and the centre's X and Y
		/// to 5 and 6.
		/// </summary>
		public DewarpParams GetDewarpParams()
		{
			return new DewarpParams
			{
				Coefficient2 = Phi,
				Coefficient4 = Radius,
				Coefficient1 = Theta,
				Coefficient3 = Zoom,
				Coefficient5 = Center.X,
				Coefficient6 = Center.Y
			};
		}

		/// <summary>
		/// Zero means unset here, so a value truly meant to be 0, such as Theta 0, is also replaced
		/// by its default.
		/// </summary>
		[OnDeserialized]
		private void OnDeserializedMethod(StreamingContext context)
		{
			if (Center == new Point(0, 0))
			{
				Center = FishEyeSettings.DefaultSettings().ViewCenter;
			}

			if (Zoom == 0)
			{
				Zoom = VirtualPtzSettings.DefaultSettings().Zoom;
			}

			if (Theta == 0)
			{
				Theta = VirtualPtzSettings.DefaultSettings().Theta;
			}

			if (Phi == 0)
			{
				Phi = FishEyeSettings.DefaultSettings().Angle0;
			}

			if (Radius == 0)
			{
				Radius = FishEyeSettings.DefaultSettings().FishEyeRadius;
			}
		}
	}

	[Serializable]
	public class DoublePanoramaSettings : BaseDewarpParams
	{
		public static DoublePanoramaSettings DefaultSettings()
		{
			DoublePanoramaSettings ps = new DoublePanoramaSettings();
			ps.Phi = FishEyeSettings.DefaultSettings().Angle0;
			ps.Radius = FishEyeSettings.DefaultSettings().FishEyeRadius;
			ps.Center = FishEyeSettings.DefaultSettings().ViewCenter;
			return ps;
		}

		/// <summary>
		/// All five fields are copied; Point is a struct, so the centre is copied by value.
		/// </summary>
		public override object Clone()
		{
			return new DoublePanoramaSettings
			{
				Center = Center,
				Phi = Phi,
				Radius = Radius,
				Theta = Theta,
				Zoom = Zoom
			};
		}
	}

	[Serializable]
	public class QuadViewSettings : BaseDewarpParams
	{
		public static QuadViewSettings DefaultSettings()
		{
			QuadViewSettings ps = new QuadViewSettings();
			ps.Phi = FishEyeSettings.DefaultSettings().Angle0;
			ps.Radius = FishEyeSettings.DefaultSettings().FishEyeRadius;
			ps.Center = FishEyeSettings.DefaultSettings().ViewCenter;
			return ps;
		}

		public override object Clone()
		{
			return new QuadViewSettings
			{
				Center = Center,
				Phi = Phi,
				Radius = Radius,
				Theta = Theta,
				Zoom = Zoom
			};
		}
	}

	[Serializable]
	public class VirtualPtzSettings : BaseDewarpParams
	{
		private const double MaxTheta = 90.0;
		private const double MinTheta = -5.0;
		private const double ThetaNorm = 30.0; 

		/// <summary>
		/// A value is rejected outright, leaving Theta unchanged, when value plus 30 times Zoom
		/// exceeds 90. Otherwise it is clamped to the range -5 to 90. With Zoom 0.4 the limit is
		/// 78: setting 80 is ignored and 70 is kept.
		/// </summary>
		public double IncorrectTheta
		{
			get
			{
				return Theta;
			}
			set
			{
				if (value + ThetaNorm * Zoom > MaxTheta)
				{
					return;
				}

				Theta = SetVal(value, MinTheta, MaxTheta);
			}
		}

		/// <summary>
		/// Zoom is clamped to 0.1 to 0.75, then Theta is lowered if needed to keep Theta plus 30
		/// times Zoom at or below 90. For example, Theta 75 with zoom 0.75 exceeds (90-75)/30 =
		/// 0.5, so Theta becomes 67.5.
		/// </summary>
		public double IncorrectZoom
		{
			get
			{
				return Zoom;
			}
			set
			{
				Zoom = SetVal(value, MinZoom, MaxZoom);
				if (Zoom > (MaxTheta - Theta) / ThetaNorm)
				{
					Theta = MaxTheta - ThetaNorm * Zoom;
				}
			}
		}

		public static VirtualPtzSettings DefaultSettings()
		{
			var res = new VirtualPtzSettings();
			// 45 plus 30 times 0.4 gives 57, within the limit of 90.
			res.Theta = 45.0;
			res.Zoom = 0.4;

			res.Phi = FishEyeSettings.DefaultSettings().Angle0;
			res.Radius = FishEyeSettings.DefaultSettings().FishEyeRadius;
			res.Center = FishEyeSettings.DefaultSettings().ViewCenter;
			return res;
		}

		private const double MinZoom = 0.1;
		private const double MaxZoom = 0.75;

		/// <summary>
		/// Plain clamp to minVal..maxVal; a NaN proposal fails both comparisons and is returned
		/// unchanged.
		/// </summary>
		private static double SetVal(double proposalVal, double minVal, double maxVal)
		{
			if (proposalVal > maxVal)
			{
				return maxVal;
			}

			if (proposalVal < minVal)
			{
				return minVal;
			}

			return proposalVal;
		}

		public override object Clone()
		{
			return new VirtualPtzSettings
			{
				Center = Center,
				Phi = Phi,
				Radius = Radius,
				Theta = Theta,
				Zoom = Zoom
			};
		}
	}

	[Serializable]
	internal class FishEyeVisualisatorSettings : ICloneable
	{
		#region property
		[OptionalField]
		private FishEyeVisMode _mode;

		[OptionalField]
		private bool _isJoysticsVisible;

		/// <summary>
		/// Kept only so older streams can be read; OnDeserializedMethod moves its value into Mode
		/// and then clears it.
		/// </summary>
		[OptionalField]
		[Obsolete]
		public Gardalor.GUI.ParameterWithChangeHandler<FishEyeVisMode> VisMode;

		[OptionalField]
		public VirtualPtzSettings PtzSettings;

		[OptionalField]
		public DoublePanoramaSettings PanoramaSettings;

		[OptionalField]
		public QuadViewSettings QuadSettings;

		[Obsolete]
		[OptionalField]
		public Gardalor.GUI.ParameterWithChangeHandler<bool> JoysticsVisibility;

		public FishEyeVisMode Mode
		{
			get
			{
				return _mode;
			}
			set
			{
				_mode = value;
			}
		}

		public bool IsJoysticsVisible
		{
			get
			{
				return _isJoysticsVisible;
			}
			set
			{
				_isJoysticsVisible = value;
			}
		}
		#endregion

		/// <summary>
		/// Chains to the private constructor so all three sets exist before radius, angle and
		/// centre are copied into them. A null config leaves the defaults.
		/// </summary>
		public FishEyeVisualisatorSettings(FishEyeSettings serverConfig)
			: this()
		{
			if (null != serverConfig)
			{
				PtzSettings.Radius = serverConfig.FishEyeRadius;
				PtzSettings.Phi = serverConfig.Angle0;
				PtzSettings.Center = serverConfig.ViewCenter;

				PanoramaSettings.Radius = serverConfig.FishEyeRadius;
				PanoramaSettings.Phi = serverConfig.Angle0;
				PanoramaSettings.Center = serverConfig.ViewCenter;

				QuadSettings.Radius = serverConfig.FishEyeRadius;
				QuadSettings.Phi = serverConfig.Angle0;
				QuadSettings.Center = serverConfig.ViewCenter;
			}
		}

		public static FishEyeVisualisatorSettings DefaultSettings()
		{
			return new FishEyeVisualisatorSettings();
		}

		/// <summary>
		/// Also used by DefaultSettings and by Clone's object initializer.
		/// </summary>
		private FishEyeVisualisatorSettings()
		{
			ReInitIfNull();
		}

		#region private
		/// <summary>
		/// Obsolete wrappers are migrated first, then any parameter set absent from the stream is
		/// filled with defaults.
		/// </summary>
		[OnDeserialized]
		private void OnDeserializedMethod(StreamingContext context)
		{
			if (null != VisMode)
			{
				Mode = VisMode.GetValue();
				VisMode = null;
			}

			if (null != JoysticsVisibility)
			{
				IsJoysticsVisible = JoysticsVisibility.GetValue();
				JoysticsVisibility = null;
			}

			ReInitIfNull();
		}

		private void ReInitIfNull()
		{
			if (null == PtzSettings)
			{
				PtzSettings = VirtualPtzSettings.DefaultSettings();
			}

			if (null == PanoramaSettings)
			{
				PanoramaSettings = DoublePanoramaSettings.DefaultSettings();
			}

			if (null == QuadSettings)
			{
				QuadSettings = QuadViewSettings.DefaultSettings();
			}
		}
		#endregion

		/// <summary>
		/// Each parameter set is cloned, so the copy shares no set with the original; the obsolete
		/// fields are not copied.
		/// </summary>
		public object Clone()
		{
			return new FishEyeVisualisatorSettings
			{
				Mode = Mode,
				IsJoysticsVisible = IsJoysticsVisible,
				PtzSettings = (VirtualPtzSettings)PtzSettings.Clone(),
				PanoramaSettings = (DoublePanoramaSettings)PanoramaSettings.Clone(),
				QuadSettings = (QuadViewSettings)QuadSettings.Clone()
			};
		}
	}
}
