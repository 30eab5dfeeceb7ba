using StreamHelpers;

namespace CameraStreaming
{
    /// <summary>
    /// This frame channel routes both motion data and alarm data to the same connector callback.
    /// </summary>
    internal class DetectionDataProviderFactory : FrameChannel
    {
        #region Private Fields

        private readonly MetaDetectionConnector detectionConnector;

        #endregion Private Fields

        #region Public Constructors

        public DetectionDataProviderFactory(DeviceEvents.FrameBufferPool bufferPool, MetaDetectionConnector metaDetectionConnector) : base(bufferPool)
        {
            detectionConnector = metaDetectionConnector;
        }

        #endregion Public Constructors

        #region Protected Properties

        /// <summary>
        /// Creates the consumer that passes motion detection data to the connector.
        /// </summary>
        protected override MetaDataConsumerBase CreateMotionDetector(bool enabled)
        {
            // The enabled flag is not checked, so the motion consumer is always created.
            return new MotionDataConsumer(BufferPool) { DataReceived = detectionConnector.ProcessDetectionData };
        }

        /// <summary>
        /// Creates the consumer that passes alarm detection data to the connector.
        /// </summary>
        protected override PacketBorderKind CreateAlarmDetector()
        {
            return new AlarmDataConsumer(BufferPool) { DataReceived = detectionConnector.ProcessDetectionData };
        }
        #endregion Protected Properties
    }
}
