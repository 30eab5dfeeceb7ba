/*
 * Receives frames for one session and checks their type. It creates the packager lazily on the
 * first H.264 I-frame and drops earlier frames. The packager reports finished transport segments
 * back through IHlsResult, and they are re-raised as MediaSegmentReady. NoMoreFrames raises
 * NoMoreMediaSegments. One timestamp store is created here and shared with the packager.
 */
using System;
using System.Collections.Concurrent;
using System.Timers;
using SymeZo.Hls.FFmpeg;
using SymeZo.Hls.Utils;
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using Gardalor.NewArchive;
using Gardalor.IpDevices;
using SymeZo;
using SymeZo.Utils;

namespace SymeZo.Hls
{
    sealed class HlsWriter : IHlsWriter, IHlsResult
    {

        public event Action<MpegTranportStreamSegment> MediaSegmentReady;

        public event Action NoMoreMediaSegments;

        /// <summary>
        /// Also becomes the video frame-rate denominator after Math.Abs and truncation. For
        /// example, 40.7 becomes 40.
        /// </summary>
        private double _avgMuxerFrameInterval;

        private H264ToHslPackager _h264ToHslPackager;

        private readonly HlsTimeStampStorage _hlsTimeStampStorage;

        private readonly HlsWorkerParameters _hlsWorkerParameters;

        public HlsWriter(HlsWorkerParameters hlsWorkerParameters, double avgMuxerFrameInterval)
        {
            _avgMuxerFrameInterval = avgMuxerFrameInterval;
            _hlsWorkerParameters = hlsWorkerParameters;
            _hlsTimeStampStorage = new HlsTimeStampStorage(avgMuxerFrameInterval);
        }

        public void WriteFrame(FrameRef fr)
        {
            var tempFrame = fr.FrameWrapper;

            // Because && binds tighter than ||, this rejects only non-H.264 video and non-AAC
            // sound. Other frame kinds pass.
            if (tempFrame.IsVideoFrame() && !tempFrame.IsH264 || tempFrame.IsSoundFrame && tempFrame.EncodingFormat != FrameEncodingFormats.AAC)
            {
                throw new HlsException("Wrong frame type came in processing HLS Worker.");
            }

            // Until an I-frame arrives the packager stays null and each frame is dropped.
            if (_h264ToHslPackager == null)
            {
                if (!Initialize(fr.FrameWrapper))
                {
                    return;
                }
            }

            if(_h264ToHslPackager != null)
            {
                _h264ToHslPackager.WriteFrame(fr.FrameWrapper);
            }
        }

        public void NoMoreFrames()
        {
            // Copied to a local so a concurrent unsubscribe cannot null it between the check and
            // the call.
            var handler = this.NoMoreMediaSegments;
            if (handler != null)
            {
                handler();
            }
        }

        public void Dispose()
        {
            var tempPacker = _h264ToHslPackager;

            // Cleared before disposing, so a repeated Dispose finds null and does nothing.
            _h264ToHslPackager = null;

            if (tempPacker != null)
            {
                tempPacker.Dispose();
            }

            // Events are cleared so no handler runs after disposal.
            MediaSegmentReady = null;

            NoMoreMediaSegments= null;
        }

        /// <summary>
        /// Called by the packager, which received this writer as its result receiver, whenever a
        /// segment is complete.
        /// </summary>
        void IHlsResult.MpegTsSegmentReady(MpegTranportStreamSegment mpegTranportStreamSegment)
        {
            var handler = this.MediaSegmentReady;
            if (handler != null)
            {
                handler(mpegTranportStreamSegment);
            }
        }

        private bool Initialize(RawFrameWrapper rawH264Frame)
        {
            // Packaging needs the codec extradata carried by an I-frame.
            if (! (rawH264Frame.IsH264 && rawH264Frame.IsIFrame))
            {
                return false;
            }

            //initilize packer
            var hlsVideoStreamPackingOptions = new HlsVideoStreamPackingOptions(((Gardalor.Frames.Video.RawH264IFrame)rawH264Frame.Frame).SpecInitData, (int)Math.Abs(_avgMuxerFrameInterval), 1, 352, 288);

            // Fixed audio settings. The sound flag below is false regardless of the session's
            // IsSoundOn.
            var hlsAudioStreamPackingOptions = new HlsAudioStreamPackingOptions(1, 1600, 64000, 16, 0, 0);

            var hlsPackingOptions = new HlsPackingOptions(false, hlsVideoStreamPackingOptions, hlsAudioStreamPackingOptions, _hlsWorkerParameters.PlayListName);
            _h264ToHslPackager = new H264ToHslPackager(hlsPackingOptions, this, _hlsTimeStampStorage);
            return true;
        }
    }
}
