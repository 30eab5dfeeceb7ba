namespace Gardalor.Analysis.TrackerNS
{
    /// <summary>
    /// Coordinates of the tracker's events to the view's: from fractions of the picture, or from the native library's
    /// 65000ths (CoordinateConverter), to the view's units for its width or height.
    /// </summary>
    public static class EventAlertCrdConvertor
    {
        public static double ConvertRelToIfaceCrd(double relative, double size)
        {
            return relative * size;
        }

        public static double ConvertLibToIfaceCrd(int lib, double size)
        {
            return CoordinateConverter.NativeToFloat(lib) * size;
        }
    }
}
