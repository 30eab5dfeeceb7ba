/*
 * Raw event carrying a frame-rate value and a flag marking it critical, both set through the
 * constructor.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace Alrelin.ZalraRo
{
    [Serializable, Guid("84B48717-936F-4EC3-9CE0-04BCBDB255BC")] // Must keep it!!!
    public class PeopleCountingCriticalFpsEvent : RawEvent
    {
        /// <summary>
        /// Takes the flag first and the fps second.
        /// </summary>
        public PeopleCountingCriticalFpsEvent(bool isFpsCritical, double fps)
        {
            Fps = fps;
            IsFpsCritical = isFpsCritical;
        }

        public bool IsFpsCritical { get; set; }

        public double Fps { get; set; }
    }
} 
