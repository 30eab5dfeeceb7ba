namespace Gardalor.IpDevices.Events
{
    /// <summary>A thermal camera measured the temperatures of its picture, one value (degrees Celsius) a cell of the grid.</summary>
    [System.Serializable, GardalorSerializable]
    public class TemperatureMeasurementDeviceEvent : IpDeviceEvent
    {
        public TemperatureMeasurementDeviceEvent(float[,] temperatures)
        {
            Temperatures = temperatures;
        }

        /// <summary>The grid as the stream measured it; the event keeps the array it was given.</summary>
        public float[,] Temperatures { get; }
    }
}
