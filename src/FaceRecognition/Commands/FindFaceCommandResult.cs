/*
 * Result of a face search: the matching archive events plus paging data telling whether more
 * events remain and which time interval was searched last. The full constructor stores the
 * caller's list as is. The short one builds an empty result for a failed or empty search.
 * Read-only properties expose the four fields unchanged.
 */
using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;

namespace FaceRecognition.Commands
{
	[Serializable]
    [GardalorSerializable]
    public sealed class FindFaceCommandResult : FaceCommandResult
    {
        private readonly IReadOnlyList<IArchiveEvent> _faces;
        private readonly bool _areEventsLeft;
        private readonly DateTime _lastIntervalStartUtc;
        private readonly DateTime _lastIntervalEndUtc;

        public FindFaceCommandResult(IReadOnlyList<IArchiveEvent> faces, bool areEventsLeft, DateTime lastIntervalStartUtc, DateTime lastIntervalEndUtc,
            bool isCommandFail = false, bool isModuleLoadingFail = false, string errorMessage = null) : base(isCommandFail, isModuleLoadingFail, errorMessage)
        {
            _faces = faces;
            _areEventsLeft = areEventsLeft;
            _lastIntervalStartUtc = lastIntervalStartUtc;
            _lastIntervalEndUtc = lastIntervalEndUtc;
        }

        /// <summary>
        /// Uses an empty list rather than null, so readers of Faces can iterate without a null
        /// check; both interval bounds become DateTime.MinValue and AreEventsLeft is false, so no
        /// further page is signalled.
        /// </summary>
        public FindFaceCommandResult(bool isCommandFail = false, bool isModuleLoadingFail = false, string errorMessage = null) : base(isCommandFail, isModuleLoadingFail, errorMessage)
        {
            _faces = new List<IArchiveEvent>();
            _areEventsLeft = false;
            _lastIntervalStartUtc = DateTime.MinValue;
            _lastIntervalEndUtc = DateTime.MinValue;
        }

        public IReadOnlyList<IArchiveEvent> Faces
        {
            get { return _faces; }
        }

        public bool AreEventsLeft
        {
            get { return _areEventsLeft; }
        }

        public DateTime LastIntervalStartUtc
        {
            get { return _lastIntervalStartUtc; }
        }

        public DateTime LastIntervalEndUtc
        {
            get { return _lastIntervalEndUtc; }
        }
    }
}
