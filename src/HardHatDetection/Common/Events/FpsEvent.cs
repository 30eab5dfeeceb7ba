/*
 * An immutable status event that carries a measured frame rate and a low-rate flag; both values
 * are fixed in the constructor and exposed only through read-only properties.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace HardHatDetection.Common.Events
{
    /// <summary>
    /// Reports the measured frame rate and whether it counts as low.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [DistributeEventOnArchiveServer(true, false)]
    [Guid("47DB2540-6C58-4BD7-AA8F-C99CB8BBCE87")]
    public class FpsEvent : StatusEvent
    {
        private readonly double _fps;
        /// <summary>
        /// Supplied by the caller; this class never compares the rate against any threshold itself.
        /// </summary>
        private readonly bool _isLow;

        public FpsEvent(double fps, bool isLow)
        {
            _fps = fps;
            _isLow = isLow;
        }

        public double Fps
        {
            get { return _fps; }
        }

        public bool IsLow
        {
            get { return _isLow; }
        }
    }
}
