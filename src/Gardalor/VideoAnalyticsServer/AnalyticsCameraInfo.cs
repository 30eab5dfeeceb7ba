/*
 * Serializable description of a camera for the analytics server: its id, per-analyst settings, the
 * analysts attached for editing, and its stream, rotation, motion detection and perspective
 * settings.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis;
using Gardalor.Config;
using Gardalor.Network.WebSockets.Dto;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.VideoAnalyticsServer
{
    [Serializable]
    internal class AnalyticsCameraInfo
    {
        public Guid CameraId { get; set; }

        /// <summary>
        /// Keys are analyst Guids; the byte arrays are stored as they are and not interpreted by
        /// this class.
        /// </summary>
        public Dictionary<Guid, byte[]> AnalystsSettings { get; set; }

        public List<Guid> AttachedAnalystsForEditing { get; set; }

        public int AnalyzeTemp { get; set; }

        public SubStreamParameters StreamSettings { get; set; }

        public RotationModes StreamRotationMode { get; set; }

        public MotionDetectionSettings MotionDetectionSettings { get; set; }

        public PerspectiveSettings PerspectiveSettings { get; set; }
    }
}
