/*
 * Debug status of one trajectory node: its detection result, a free-form info text, and
 * TrackingLost and FromReference flags, all fixed at construction.
 */
namespace MaskDetection.Common
{
    using System;
    using Gardalor;

    [Serializable]
    [GardalorSerializable]
    public class TrajectoryNodeDebugStatus
    {
        private readonly string _info;
        private readonly bool _trackingLost;
        private readonly bool _fromReference;
        private DetectionResultType _resultType;

        public TrajectoryNodeDebugStatus(DetectionResultType resType, string status, bool trackingLost, bool fromReference)
        {
            _resultType = resType;
            // The status argument is exposed through Info, not through a property named Status.
            _info = status;
            _trackingLost = trackingLost;
            _fromReference = fromReference;
        }

        /// <summary>
        /// The backing field is not readonly, but no code in this class reassigns it after the
        /// constructor.
        /// </summary>
        public DetectionResultType ResultType { get { return _resultType; } }
        public string Info { get { return _info; } }
        public bool TrackingLost { get { return _trackingLost; } }
        public bool FromReference { get { return _fromReference; } }
    }
}
