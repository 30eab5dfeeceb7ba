/*
 * Derives a zone's pixel geometry from alert settings: UpdateZone scales the two stored points by
 * the frame size into a CrossingLine, projects the configured object size onto that line, and from
 * the projections builds proximity ranges, inverse scale factors, a minimum area and per-speed-bin
 * areas. UpdateZone must run before these public fields are read, since until then they hold their
 * defaults.
 */
using System;
using System.Drawing;

using Gardalor.Analysis.TrackerNS;
using System.Windows;

namespace Alrelin.ZalraRo.ClusterTracking {
	class IntrusionZone {		
		public const int SpeedBinCount = 5;		
		public const int HistoryLength = 15;
		public const int MaxLostFrames = 6;
		public const double ScaleReference = 500;			
		const	double	MinAreaFactor = 0.1;
		public double ZoneArea;
		public IntrusionZone.ProximityRange Proximity;
		public IntrusionZone.ScaleFactors InverseScale;		
        readonly AlertSettings _alertSettings;
        public CrossingLine CrossingLine;
        public IntrusionZone(AlertSettings settings) {
            _alertSettings = settings.Clone();
        }

        public void UpdateZone(System.Drawing.Size size) {                        
            var p0 = _alertSettings.Points[0];
            var p1 = _alertSettings.Points[1];
			p0.X *= size.Width;
			p1.X *= size.Width;
			p0.Y *= size.Height;
			p1.Y *= size.Height;
            // Any direction other than RightArrow reverses the points, which flips the normal and
            // so swaps which crossing counts as FirstDirection.
            CrossingLine = _alertSettings.Direction_PeopleCounting == Direction.RightArrow ? new CrossingLine(p0, p1) : new CrossingLine(p1, p0);
			var objSize = new System.Windows.Size(size.Width * _alertSettings.ObjWidth_PC, size.Height * _alertSettings.ObjHeight_PC);			
			double width, height;
			// Relies on CrossingLine being set just above. Example: a 1000×500 frame with
			// ObjWidth_PC 0.05 and ObjHeight_PC 0.2 gives objSize 50×100; on a horizontal line
			// width = 100 (across) and height = 50 (along), so Near 330, Depth 150, Lateral 40.
			GetObjectExtent(objSize, out width, out height);			
			Proximity = new ProximityRange(width, height);
			InverseScale = new ScaleFactors(width, height);
			var refSQ = objSize.Width * objSize.Height;
			ZoneArea = refSQ * MinAreaFactor;
			// Areas use the object's full area, not the projected extent: 5000 gives ZoneArea 500
			// and bins 1400, 3500, 6000, 8000, 10000.
			for (var i = 0; i < SpeedBinCount; i++) SpeedBinAreas[i] = refSQ * SpeedBinThresholds[i];
		}
		void GetObjectExtent(System.Windows.Size objSize, out double o_width, out double o_length) {
			var p1 = new System.Windows.Vector(objSize.Width, objSize.Height);			
			CrossingLine.ProjectVector(p1, out o_width, out o_length);
			o_width = Math.Abs(o_width);
			o_length = Math.Abs(o_length);
		}
		public static readonly double[] SpeedBinThresholds = {0.28, 0.7, 1.2, 1.6, 2.0};
		/// <summary>
		/// Static, so shared by every zone; each UpdateZone call overwrites all five entries.
		/// </summary>
		public static readonly double[] SpeedBinAreas = new double[SpeedBinCount];
		public class ProximityRange {
			public const double NearFactor = 1.30;
			public const double FarFactor = 2.90;
			public readonly double Near;
			public readonly double Depth;
			public readonly double Lateral;
			const double NearWidthFactor = 3.3;
			const double DepthHeightFactor = 3;
			const double LateralWidthFactor = 0.40;
			public ProximityRange(double dWidth, double dHeight) {
				Near = NearWidthFactor * dWidth;
				Depth = DepthHeightFactor * dHeight;
				Lateral = LateralWidthFactor * dWidth;
			}
		}
		public class ScaleFactors {
			public const double MinFactor = 0.15;
			public const double FallbackScale = 3.0;
			public const double DepthRatio = 1.20;
			public readonly double InverseWidth;
			public readonly double InverseHeight;
			public ScaleFactors(double dWidth, double dHeight) {
				// With width 100 and height 50 these give 1/300 and 1/60.
				InverseWidth = 1.0 / (FallbackScale * dWidth);
				InverseHeight = 1.0 / (DepthRatio * dHeight);
			}
		}
		
		
	}
}
