using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Vidigi.Basic.Video;
using StreamHelpers;

namespace CameraStreaming
{
    public abstract class H264StreamProviderBase : LegacyHttpCameraStream
    {
        #region Private Fields

        private FrameChannel frameChannel;

        /// <summary>
        /// Stream decoding object.
        /// </summary>
        protected RtspMediaDecoder mediaDecoder;

        /// <summary>
        /// NAL unit start code.
        /// </summary>
        protected byte[] startCode;

        private readonly AlarmTriggerSink chunkSink = new ChunkPool();

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="H264StreamProviderBase"/> class.
        /// </summary>
        /// <param name="connectionParameters">Camera connection setting.</param>
        /// <param name="subStreamParameters">Stream parameters.</param>
        protected H264StreamProviderBase(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
            // The 3-byte start code 00 00 01 is the value derived classes get, unless they replace
            // it.
            startCode = new byte[] { 0x00, 0x00, 0x01 };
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
            if (DeviceSettings.IsSoundOn)
            {
                mediaDecoder = new RtspMediaDecoder(ServerAddress, ServerPort, UserLogin, UserPassword, DeviceSettings.IsNarrow, VdgStreamType.VideoAndAudio, new byte[] { 1, 3, 2 });
            }
            else
            {
                mediaDecoder = new RtspMediaDecoder(ServerAddress, ServerPort, UserLogin, UserPassword, DeviceSettings.IsNarrow, VdgStreamType.VideoOnly, new byte[] { 1, 3, 2 });
            }
            return mediaDecoder.Connect();
        }

        /// <summary>
        /// Disconnection and resource cleaning procedure.
        /// </summary>
        protected override void ClearSources()
        {
            try
            {
                if (mediaDecoder != null)
                {
                    mediaDecoder.Disconnect();
                    mediaDecoder = null;
                }
            }
            catch (Exception)
            {
                mediaDecoder = null;
                throw;
            }
        }

        /// <summary>
        /// Method receiving and processing frames until cancellation.
        /// </summary>
        /// <param name="cancellationToken">Token of cancellation of receipt of frames.</param>
        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            // The channel is rebuilt for each reception run, and it receives the fixed header
            // buffers before any camera data arrives.
            frameChannel = new FrameChannel(FramePool);
            frameChannel.FrameReceived += base.OnFrameReceived;

            // These two fixed headers are pushed before any camera data, so the decoder always
            // receives them first.
            byte[] vopl = { 0x00, 0x00, 0x01, 0xB0, 0x01 }; //vopl
            byte[] vopld = { 0x00, 0x00, 0x01, 0xB5, 0x09 }; //vopld
            frameChannel.PushBuffer(vopl, 0, vopl.Length, true, chunkSink);
            frameChannel.PushBuffer(vopld, 0, vopld.Length, true, chunkSink);

            // ReceiveFrames blocks until the token is cancelled, and it delivers each kind of data
            // through its own handler.
            mediaDecoder.ReceiveFrames(OnVideoData, OnAudioData, OnControlData, OnMetaData, cancellationToken);
        }

        private void OnVideoData(Basic.Data.ByteDataChunk segment)
        {
            frameChannel.PushData(segment, true, chunkSink);
        }

        private void OnAudioData(Basic.Data.ByteDataChunk segment)
        {
        }

        private void OnControlData(Basic.Data.ByteDataChunk segment)
        {
        }

        private void OnMetaData(Basic.Data.ByteDataChunk segment)
        {
            var neu = DeviceSettings.IsCamMDEnabled;
        }

        #endregion Protected Methods
    }}
