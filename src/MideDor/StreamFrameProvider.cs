/*
 * Connects a stream client, decodes the byte chunks it receives into video frames and publishes
 * each frame, paced when the stream reports a frame rate. OpenStream must run before PlaybackLoop,
 * which uses the connected client. ClearSources disconnects the client. A null or empty chunk
 * flushes the decoder instead of submitting data. NAL unit validation is switched on or off once,
 * in the constructor.
 */
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

namespace MideDor
{
    using System.Threading;

    public abstract class StreamFrameProvider : CameraStreamBase
    {
        private StreamClient streamClient = null;

        private FramePacer2 framePacer = null;

        private readonly VideoCodec2 nalUnitValidator;

        private VideoStreamDecoder videoFrameSource = null;

        public StreamFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {
            var enableValidation = GetBoolParameter("usenalunitvalidation", false);
            nalUnitValidator = new NalUnitValidator(enableValidation);
        }

        protected override bool OpenStream(CancellationToken b)
        {
            // Основным у примочки считается поток с номером 1 (нумерация с единицы)
            int controllerStreamNum = conParams.ChannelNum == 0 ? 0 : conParams.ChannelNum - 1;
            // Channel 0 and channel 1 both map to stream index 0, and channel 3 maps to index 2.
            streamClient = new StreamClient(credentials, ipAddress, port, subParams.StreamType, conParams.IsNarrow, controllerStreamNum, conParams.IsIpv6Enabled, false);
            if (!streamClient.Connect())
            {
                return false;
            }

            var framerate = streamClient.GetFrameRate();
            if (framerate.HasValue)
            {
                // Interval between frames in milliseconds, for example 1000 / 25 gives 40.
                var deltaT = 1000 / (framerate.Value);
                framePacer = new FramePacer2(deltaT);
                Logger.Log($"FPS: {framerate.Value}");
            }
            else
            {
                // Without a frame rate, framePacer stays null and frames are published without
                // pacing.
                Logger.Log("Не удалось получить значение FPS");
            }
            return true;
        }

        protected override void ClearSources()
        {
            if (streamClient != null)
            {
                streamClient.Disconnect();
                // Clearing the reference makes a repeated ClearSources do nothing.
                streamClient = null;
            }
        }

        /// <summary>
        /// Relies on OpenStream having connected streamClient. The frame handler is attached before
        /// receiving starts so no early frame is missed.
        /// </summary>
        protected override void PlaybackLoop(CancellationToken b)
        {
            videoFrameSource = new VideoStreamDecoder(memoryManager);
            videoFrameSource.FrameReceived += OnVideoFrameReceived;
            streamClient.StartReceiving(OnChunkReceived);
        }

        protected void OnChunkReceived(ByteDataChunk b)
        {
            if (b == null || b.Length <= 0)
            {
                // A null or empty chunk flushes the decoder rather than being submitted.
                videoFrameSource.Flush();
                return;
            }

            videoFrameSource.Submit(b, true, nalUnitValidator);
        }

        protected void OnVideoFrameReceived(RawVideoFrame b)
        {
            // The pacer exists only when OpenStream obtained a frame rate.
            if (framePacer != null)
            {
                framePacer.Wait();
            }

            PublishFrame(b);
        }
    }
}
