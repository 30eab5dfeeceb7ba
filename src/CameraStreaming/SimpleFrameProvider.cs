using System.Threading;
using Gardalor.RealTimeFrameProviding;
using StreamHelpers;

namespace CameraStreaming
{
    /// <summary>
    /// This provider decodes MJPEG frames with no RTSP session, and passes each one through the
    /// base class's frame handler.
    /// </summary>
    internal class SimpleFrameProvider : LegacyHttpCameraStream
    {
        #region Private Fields

        private FrameChannel frameChannel;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleFrameProvider"/> class.
        /// </summary>
        /// <param name="connectionParameters">Camera connection setting.</param>
        /// <param name="subStreamParameters">Stream parameters.</param>
        public SimpleFrameProvider(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Connection procedure.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns><b>True</b> if the connection is passed successfully.
        /// <b>False</b> if the connection is canceled.</returns>
        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            frameChannel = new FrameChannel(FramePool);
            frameChannel.FrameReceived += OnFrameReceived;

            return true;
        }

        /// <summary>
        /// Disconnection and resource cleaning procedure.
        /// </summary>
        protected override void ClearSources()
        {
            // Unsubscribing stops late frames from reaching a provider that has been disconnected.
            frameChannel.FrameReceived -= OnFrameReceived;
        }

        /// <summary>
        /// Method receiving and processing frames until cancellation.
        /// </summary>
        /// <param name="cancellationToken">Token of cancellation of receipt of frames.</param>
        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            AlarmTrigger trigger = new AlarmTrigger();
            // The throttle paces the loop so that frames are requested at most once per its 2000
            // interval and the loop does not spin.
            CommandThrottle throttle = new CommandThrottle(2000);

            // The loop checks both the provider's stop flag and the token, so either one ends
            // reception after the current frame.
            while (!IsStopRequested && !cancellationToken.IsCancellationRequested)
            {
                // ReSharper disable once RedundantArgumentDefaultValue.
                frameChannel.PushFrame(MjpegDecoder.Instance, true, trigger);
                throttle.Wait();
            }
        }

        #endregion Protected Methods
    }
}
