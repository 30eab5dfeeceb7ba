/*
 * Converts between float geometry and the native library's integer fixed-point format, which uses
 * a scale of 65000. It also moves the min and max zone sizes between ChannelSettings and the
 * native parameter wrapper.
 */
using System;
using System.Drawing;
using Gardalor.Analysis.TrackerNS;

public static class TrackerGeometry
{
	public static int ToFixedPoint(float value)
	{
		// For example, 0.5 becomes 32500. Math.Round rounds midpoints to the even integer.
		return (int)Math.Round((double)(value * 65000f));
	}

	public static float FromFixedPoint(int value)
	{
		return value / 65000f;
	}

	public static Rectangle ToNativeRect(RectangleF rect)
	{
		return new Rectangle(ToFixedPoint(rect.X), ToFixedPoint(rect.Y), ToFixedPoint(rect.Width), ToFixedPoint(rect.Height));
	}

	public static RectangleF FromNativeRect(Rectangle rect)
	{
		return new RectangleF(FromFixedPoint(rect.X), FromFixedPoint(rect.Y), FromFixedPoint(rect.Width), FromFixedPoint(rect.Height));
	}

	public static LibChannelParamWrapper GetWrapper(ChannelSettings settings, int imageWidth, int imageHeight, TrackerType type)
	{
		// The wrapper starts from library defaults; only the size thresholds, image dimensions and
		// tracker type are overwritten.
		LibChannelParamWrapper defaultSettings = DefaultSettingsProvider.GetDefaultSettings();
		FillThresholdSizes(settings, defaultSettings);
		// Each dimension is written to both the param field and the full-size field.
		int size = (defaultSettings.param.imageWidth = imageWidth);
		defaultSettings.imageFullWidth = size;
		size = (defaultSettings.param.imageHeight = imageHeight);
		defaultSettings.imageFullHeight = size;
		defaultSettings.param.trackerType = (int)type;
		return defaultSettings;
	}

	public static ChannelSettings GetSettings(LibChannelParamWrapper param)
	{
		return new ChannelSettings
		{
			MinZone = FromNativeRect(new Rectangle(0, 0, param.param.minWidth, param.param.minHeight)),
			MaxZone = FromNativeRect(new Rectangle(0, 0, param.param.maxWidth, param.param.maxHeight))
		};
	}

	public static void FillThresholdSizes(ChannelSettings src, LibChannelParamWrapper dst)
	{
		// Only width and height are converted; the X and Y of each zone are not passed to the
		// native side.
		dst.param.minWidth = ToFixedPoint(src.MinZone.Width);
		dst.param.minHeight = ToFixedPoint(src.MinZone.Height);
		dst.param.maxWidth = ToFixedPoint(src.MaxZone.Width);
		dst.param.maxHeight = ToFixedPoint(src.MaxZone.Height);
	}
}
