using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Vidigi.Basic.Video;
using StreamHelpers;

namespace CameraStreaming
{
    public abstract class VideoStreamProviderBase : LegacyHttpCameraStream
    {
        #region Private Fields

        private readonly AlarmTriggerSink frameSink;

        /// <summary>
        /// Consumer receiving encoded data from the stream decoding object.
        /// </summary>
        private FrameChannel frameChannel;

        /// <summary>
        /// Stream decoding object.
        /// </summary>
        protected RtspMediaDecoder videoDecoder;

        protected RtspMediaHandler mediaHandler;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoStreamProviderBase"/> class.
        /// </summary>
        /// <param name="connectionParameters">Camera connection setting.</param>
        /// <param name="subStreamParameters">Stream parameters.</param>
        protected VideoStreamProviderBase(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
            // The "usenalunitvalidation" setting defaults to false and is read once, when the
            // provider is constructed.
            bool neu = GetBoolSetting("usenalunitvalidation", false);
            frameSink = new NalUnitValidator(neu);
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
            // Audio is requested from the decoder only when sound is on. Apart from that, both
            // branches pass the same arguments.
            if (DeviceSettings.IsSoundOn)
            {
                videoDecoder = new RtspMediaDecoder(ServerAddress,
                    ServerPort,
                    UserLogin,
                    UserPassword,
                    DeviceSettings.IsNarrow, VdgStreamType.VideoAndAudio,
                    new byte[] { 1, 3, 2 });
            }
            else
            {
                videoDecoder = new RtspMediaDecoder(ServerAddress, ServerPort, UserLogin, UserPassword, DeviceSettings.IsNarrow, VdgStreamType.VideoOnly, new byte[] { 1, 3, 2 });
            }

            return videoDecoder.Connect();
        }

        /// <summary>
        /// Disconnection and resource cleaning procedure.
        /// </summary>
        protected override void ClearSources()
        {
            // The reference is cleared even when Disconnect throws, so a later connect starts
            // fresh, and the exception is still passed on to the caller.
            try
            {
                if (videoDecoder != null)
                {
                    videoDecoder.Disconnect();
                    videoDecoder = null;
                }
            }
            catch (Exception)
            {
                videoDecoder = null;
                throw;
            }
        }

        /// <summary>
        /// Method receiving and processing frames until cancellation.
        /// </summary>
        /// <param name="cancellationToken">Token of cancellation of receipt of frames.</param>
        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            // The channel is created at the start of reception, so frames never reach a channel
            // left over from an earlier session.
            frameChannel = new FrameChannel(FramePool);
            frameChannel.FrameReceived += base.OnFrameReceived;

            videoDecoder.ReceiveFrames(OnVideoData, OnAudioData, OnControlData, OnMetaData, cancellationToken);
        }

        /// <summary>
        /// Only video is forwarded. Audio, control and metadata segments are received and dropped.
        /// </summary>
        private void OnVideoData(Basic.Data.ByteDataChunk segment)
        {
            // ReSharper disable once RedundantArgumentDefaultValue
            frameChannel.PushData(segment, true, frameSink);
        }

        private void OnAudioData(Basic.Data.ByteDataChunk segment)
        {
        }

        private void OnControlData(Basic.Data.ByteDataChunk segment)
        {
        }

        private void OnMetaData(Basic.Data.ByteDataChunk segment)
        {
            _ = DeviceSettings.IsCamMDEnabled;
        }

        #endregion Protected Methods
    }
}
