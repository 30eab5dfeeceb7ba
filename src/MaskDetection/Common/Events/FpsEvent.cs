/*
 * Immutable event carrying a frames-per-second value and a low-rate flag, both set by the sender.
 * Nothing here computes IsLow, and it is registered with the host in the plugin's Initialize.
 */
namespace MaskDetection.Common.Events
{
    using System;
    using System.Runtime.InteropServices;
    using Gardalor;
    using Gardalor.RealTimeFrameProviding;

    [Serializable]
    [GardalorSerializable]
    [Guid("79C2E8AD-EA2E-4EAB-94A1-C9C20D6A1817")]
    [DistributeEventOnArchiveServer(true, false)]
    public class FpsEvent : RawEvent
    {
        private readonly double _fps;
        private readonly bool _isLow;

        public FpsEvent(double fps, bool isLow)
        {
            _fps = fps;
            _isLow = isLow;
        }
        public double Fps { get { return _fps; } }
        public bool IsLow { get { return _isLow; } }
    }
}
