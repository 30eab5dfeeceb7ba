/*
 * On Windows 8 and later, widens a stored window geometry by the system frame borders. On older
 * systems it returns the geometry unchanged.
 */
using System;
using System.Windows;
using Gate.Common;

namespace Gate.VideoBridge.Common
{
	internal class WindowGeometryCorrector
	{
		private readonly double _verticalBorderWidth = SystemParameters.ResizeFrameVerticalBorderWidth + SystemParameters.FixedFrameVerticalBorderWidth;
		private readonly double _horizontalBorderHeight = SystemParameters.ResizeFrameHorizontalBorderHeight + SystemParameters.FixedFrameHorizontalBorderHeight;

		public WindowGeometry GetAccurateWindowGeometry(WindowGeometry windowGeometry)
		{
			if (!IsWindows8OrAbove())
			{
				return windowGeometry;
			}

			// Top stays the same, left moves out by one vertical border, width grows by two
			// vertical borders and height by one horizontal border. With a vertical border of 8,
			// left 100 and width 640 become 92 and 656.
			double top = windowGeometry.Top;
			double left = windowGeometry.Left - _verticalBorderWidth;
			double width = windowGeometry.Width + 2 * _verticalBorderWidth;
			double height = windowGeometry.Height + _horizontalBorderHeight;

			WindowGeometry result = new WindowGeometry(top, left, width, height);
			return result;
		}

		private static bool IsWindows8OrAbove()
		{
			OperatingSystem operatingSystem = Environment.OSVersion;
			// NT version 6.2 is Windows 8, and any later NT version also passes.
			bool result = operatingSystem.Platform == PlatformID.Win32NT
						  && (operatingSystem.Version.Major > 6
						      || (operatingSystem.Version.Major == 6 && operatingSystem.Version.Minor >= 2));

			return result;
		}
	}
}
