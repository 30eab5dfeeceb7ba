/*
 * Defines a panoramic mode carrying an image pattern and a layout. It also holds the capture-mode
 * keywords, layout values and localization keys. GetPanoramicMode turns a capture-mode string and
 * a layout into a PanoramicMode named by the matching key, or into an area-number mode for
 * four-stream capture.
 */
using System;

using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Panasonic.Models.Panasonic_iPro.Video {
	[Serializable]
	public class PanasonicIProPanoramicMode : PanoramicMode {
		/// <summary>
		/// Layouts are compared with ==, so "Ceiling" in another case matches neither value.
		/// </summary>
		public const string Ceiling = "ceiling";
		public const string Wall = "wall";
		public const string Fisheye = "Fisheye";
		public const string FisheyeLocalization = "Plugins.Cameras.Overview";
		public const string Panorama = "Panorama";
		public const string PanoramaLocalization = "Plugins.Cameras.Panorama";
		public const string DoublePanorama = "Double Panorama";
		public const string DoublePanoramaLocalization = "Plugins.Cameras.DoublePanorama";
		public const string Quad = "Quad";
		public const string QuadLocalization = "Plugins.Cameras.QuadCeiling";
		public const string Single = "Single";
		public const string SingleLocalization = "Plugins.Cameras.SingleCeiling";
		public const string QuadWall = "Quad wall";
		public const string QuadWallLocalization = "Plugins.Cameras.QuadWall";
		public const string SingleWall = "Single wall";
		public const string SingleWallLocalization = "Plugins.Cameras.SingleWall";
		public const string FourStreams = "4stream";
		string _layout;
		string _imagePattern;

		public PanasonicIProPanoramicMode(string localizableName, string imagePattern, string layout) : base(localizableName) {
			Layout = layout;
			ImagePattern = imagePattern;
		}

		public string ImagePattern {
			get => _imagePattern;
			private set => _imagePattern = value;
		}

		public string Layout {
			get => _layout;
			private set => _layout = value;
		}

		/// <summary>
		/// Substring checks ignore case and run in fixed order, and the first hit wins. The result
		/// is null if nothing matches, or if a Quad or Single mode has a layout other than ceiling
		/// or wall. A null captureMode throws.
		/// </summary>
		public static PanoramicMode GetPanoramicMode(string captureMode, string layout) {
			PanoramicMode result = null;
			if (captureMode.IndexOf(Fisheye, StringComparison.InvariantCultureIgnoreCase) != -1) {
				result = new PanoramicMode(FisheyeLocalization);
			}
			else if (captureMode.IndexOf("wpanorama", StringComparison.InvariantCultureIgnoreCase) != -1) {
				result = new PanoramicMode(DoublePanoramaLocalization);
			}
			else if (captureMode.IndexOf(Panorama, StringComparison.InvariantCultureIgnoreCase) != -1) {
				result = new PanoramicMode(PanoramaLocalization);
			}
			else if (captureMode.IndexOf(Quad, StringComparison.InvariantCultureIgnoreCase) != -1) {
				if (layout == Ceiling) {
					result = new PanoramicMode(QuadLocalization);
				}
				else if (layout == Wall) {
					result = new PanoramicMode(QuadWallLocalization);
				}
			}
			else if (captureMode.IndexOf(Single, StringComparison.InvariantCultureIgnoreCase) != -1) {
				if (layout == Ceiling) {
					result = new PanoramicMode(SingleLocalization);
				}
				else if (layout == Wall) {
					result = new PanoramicMode(SingleWallLocalization);
				}
			}
      else if (captureMode.IndexOf(FourStreams, StringComparison.InvariantCultureIgnoreCase) != -1) {
        // The four-stream keyword has no localization constant and maps to area number 1.
        result = new PanoramicModeAreaNumber(1);
      }
			return result;
		}
	}
}
