namespace StreamHelpers
{
    /// <summary>
    /// Maps a value of the device's range linearly onto another range, given as (source maximum, source minimum, target
    /// maximum, target minimum), as the Melnonex thermal monitor (ThermalAlarmMonitor.cs) maps the camera's 0..8192 coordinates
    /// onto 0..1; the left-out CameraStreaming/PtzCamera.cs names it too.
    /// </summary>
    public class CoordinateMapper
    {
        private readonly double _sourceMax;
        private readonly double _sourceMin;
        private readonly double _targetMax;
        private readonly double _targetMin;

        public CoordinateMapper(double sourceMax, double sourceMin, double targetMax, double targetMin)
        {
            _sourceMax = sourceMax;
            _sourceMin = sourceMin;
            _targetMax = targetMax;
            _targetMin = targetMin;
        }

        public double Map(double value)
        {
            return _targetMin + (value - _sourceMin) * (_targetMax - _targetMin) / (_sourceMax - _sourceMin);
        }
    }
}
