/*
 * Fills the parser's rule list once, at construction, with a single default detection rule stored
 * in nJrGdKfhc4L.
 */
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;
using Basic.Device.Analysts.QueueMonitoring;

namespace CameraStreaming
{
    internal class DetectionRuleRegistry : IFrameEventParser
    {
        public DetectionRuleRegistry()
        {
            nJrGdKfhc4L = CreateRules();
        }

        /// <summary>
        /// Each registry instance gets its own new list.
        /// </summary>
        private static List<AnalystEventDetector> CreateRules()
        {
            return new List<AnalystEventDetector> { new DefaultDetectionRule() };
        }
    }
}
