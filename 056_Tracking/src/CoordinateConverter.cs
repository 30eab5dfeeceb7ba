/*
 * Converts between fractional coordinates and the native tracker's integer units using a fixed
 * factor of 65000. It also moves minimum and maximum object sizes between ChannelSettings and
 * LibChannelParamWrapper. GetWrapper starts from ChannelDefaults, copies the sizes through
 * FillThresholdSizes and sets the image dimensions and tracker type; GetSettings reverses only the
 * sizes.
 */
using System;
using System.Drawing;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

public static partial class CoordinateConverter
{
	public static int FloatToNative(float pxs)
	{
		// The product is computed in float before rounding, and Math.Round sends midpoints to the
		// even integer; for example 0.5 becomes 32500.
		int result = (int)Math.Round((double)(pxs * 65000f));
		return result;
	}

	public static float NativeToFloat(int offset)
	{
		// This is the inverse scaling, so 32500 gives 0.5; the result is not rounded to any grid.
		float result = (float)offset / 65000f;
		return result;
	}

	public static Rectangle ToNativeRectangle(RectangleF rectangleF)
	{
		Rectangle result = new Rectangle
		{
			X = CoordinateConverter.FloatToNative(rectangleF.X),
			Y = CoordinateConverter.FloatToNative(rectangleF.Y),
			Width = CoordinateConverter.FloatToNative(rectangleF.Width),
			Height = CoordinateConverter.FloatToNative(rectangleF.Height)
		};
		return result;
	}

	public static RectangleF ToFloatRectangle(Rectangle rectangleF)
	{
		RectangleF result = new RectangleF
		{
			X = CoordinateConverter.NativeToFloat(rectangleF.X),
			Y = CoordinateConverter.NativeToFloat(rectangleF.Y),
			Width = CoordinateConverter.NativeToFloat(rectangleF.Width),
			Height = CoordinateConverter.NativeToFloat(rectangleF.Height)
		};
		return result;
	}

	public static LibChannelParamWrapper GetWrapper(ChannelSettings settings, int imageWidth, int imageHeight, TrackerType type)
	{
		var lcpw = ChannelDefaults.GetDefaultSettings();
		CoordinateConverter.FillThresholdSizes(settings, lcpw);
		lcpw.imageFullWidth = lcpw.param.imageWidth = imageWidth;
		lcpw.imageFullHeight = lcpw.param.imageHeight = imageHeight;
		lcpw.param.trackerType = (int)type;
		return lcpw;
	}

	public static ChannelSettings GetSettings(LibChannelParamWrapper param)
	{
		ChannelSettings result = new ChannelSettings
		{
			MinZone = CoordinateConverter.ToFloatRectangle(new Rectangle(0, 0, param.param.minWidth, param.param.minHeight)),
			MaxZone = CoordinateConverter.ToFloatRectangle(new Rectangle(0, 0, param.param.maxWidth, param.param.maxHeight))
		};
		return result;
	}

	public static void FillThresholdSizes(ChannelSettings src, LibChannelParamWrapper dst)
	{
		// Only zone widths and heights are transferred; zone positions are dropped.
		dst.param.minWidth = CoordinateConverter.FloatToNative(src.MinZone.Width);
		dst.param.minHeight = CoordinateConverter.FloatToNative(src.MinZone.Height);
		dst.param.maxWidth = CoordinateConverter.FloatToNative(src.MaxZone.Width);
		dst.param.maxHeight = CoordinateConverter.FloatToNative(src.MaxZone.Height);
	}
}
