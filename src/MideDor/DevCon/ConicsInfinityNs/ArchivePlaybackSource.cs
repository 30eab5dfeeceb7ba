/*
 * Plays back H.264 video recorded on an NS-series device for one channel. The constructor sets up
 * a play-time helper fed by a fragment provider, borrows the time helper shared per device
 * address, and subscribes OnVideoFrame to the decoder. PlaybackLoop walks the fragment list from
 * the requested start. For each fragment, PlayFragment opens an HTTP playBack request, splits the
 * body at its boundary and feeds the chunks to the decoder. Decoded frames come back through
 * OnVideoFrame, which stamps them with archive time before pushing them on, and ClearSources hands
 * the shared time helper back.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage.Archive;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Parsing.TransportLevel;
using ChunkReader3 = PatternParser2;
using MultipartBorderParser = PatternParser3;
using NalUnitValidator = H264VideoCodec;

namespace MideDor.DevCon.ConicsInfinityNs
{
    /// <summary>
    /// Archive video playback for Infinity NS series equipment
    /// </summary>
    internal class ArchivePlaybackSource : CameraStreamBase
    {
        // *** PRIVATE DATA ********************************************

        private readonly VideoCodec2 _frameValidator;
        private readonly VideoStreamDecoder _videoFrameSource;
        private readonly ArchivePlayTimeHelper<ArchiveFragment> _playTimeHelper;
        private readonly DeviceTimeHelper _deviceTimeHelper;
        /// <summary>
        /// These two fields form the clock pair that OnVideoFrame advances; PlayFragment resets
        /// both at the start of every fragment.
        /// </summary>
        private DateTime _lastFrameHostTime;
        private DateTime _lastFrameArchiveTime;

        // *** PUBLIC INTERFACE ****************************************

        public ArchivePlaybackSource
            (
                ConnectionParameters conParams,
                ArchiveSubStreamParameters archiveSubParams
            )
            : base (conParams, archiveSubParams)
        {
            var fragmentProvider = new ArchiveFragmentProvider10 (conParams);
            _playTimeHelper =
                new ArchivePlayTimeHelper<ArchiveFragment> (archiveSubParams, fragmentProvider.GetArchiveFragments);
            // Taken from a pool keyed by ConParams.Address; ClearSources returns it under the same
            // address.
            _deviceTimeHelper = DeviceTimeHelperSharing.GetDeviceTimeSharedHelper (conParams);
            _frameValidator = new NalUnitValidator (false);
            _videoFrameSource = new VideoStreamDecoder (memoryManager);
            // Frames decoded from the chunks submitted in PlayFragment are delivered through this
            // handler.
            _videoFrameSource.FrameReceived += OnVideoFrame;
        }

        // *** PROTECTED SERVICES **************************************

        protected override bool OpenStream (CancellationToken cancellationToken)
        {
            // No connection is made here; each fragment opens its own HTTP request from
            // PlaybackLoop.
            return true;
        }

        protected override void ClearSources ()
        {
            DeviceTimeHelperSharing.ReturnDeviceTimeSharedHelper (ConParams);
        }

        protected override void PlaybackLoop (CancellationToken cancellationToken)
        {
            var currentStart = _playTimeHelper.GetActualStartTime ();
            var fragments = _playTimeHelper.GetArchiveFragments ();
            // Picks the last fragment starting at or before the requested time, so a start inside
            // a fragment plays from that point: with fragments starting at 14:59, 15:02 and 15:06,
            // a start of 15:03 gives index 1, and a start before 14:59 gives -1, so nothing plays.
            int index = fragments.FindLastIndex (fragment => fragment.StartTime <= currentStart);
            while (!isRunning &&
                   !cancellationToken.IsCancellationRequested &&
                   index >= 0 &&
                   index < fragments.Count)
            {
                var fragment = fragments [index];
                // Only the first fragment plays from the requested start; every later one plays
                // from its own StartTime, so gaps between recordings are skipped.
                PlayFragment (currentStart, fragment.EndTime, cancellationToken);
                index++;
                if (index < fragments.Count)
                {
                    currentStart = fragments [index].StartTime;
                }
            }
        }

        // *** PRIVATE SERVICES ****************************************

        private void PlayFragment (DateTime beginTime, DateTime endTime, CancellationToken cancellationToken)
        {
            Stream stream = null;
            try
            {
                stream = OpenPlaybackStream (beginTime, endTime);
                var parser = CreateBorderParser (stream);
                var reader = frameAssembler.CreateParser<ChunkReader3> (parser);
                // Resetting the pair here stamps the first frame of each fragment relative to
                // beginTime rather than to the previous fragment's last frame.
                _lastFrameHostTime = DateTime.UtcNow;
                _lastFrameArchiveTime = beginTime;
                while (!isRunning && !cancellationToken.IsCancellationRequested)
                {
                    // The end of the response surfaces as EndOfStreamException, which the empty
                    // catch treats as the normal end of this fragment; any other exception leaves
                    // the method after the stream is disposed.
                    ByteDataChunk chunk = reader.ReadChunk (cancellationToken);
                    _videoFrameSource.Submit (chunk, true, _frameValidator);
                }
            }
            catch (EndOfStreamException)
            {
            }
            finally
            {
                stream?.Dispose ();
            }
        }

        private void OnVideoFrame (RawFrame frame)
        {
            var hostTime = DateTime.UtcNow;
            var elapsed = hostTime - _lastFrameHostTime;
            // Stamps follow the host's arrival spacing, not encoded times: if the previous frame
            // got 15:02:01.000 and this one arrives 40 ms later, it gets 15:02:01.040.
            var archiveTime = _lastFrameArchiveTime + elapsed;
            frame.TimeStamp = archiveTime;
            base.PushFrame (frame);
            _lastFrameHostTime = hostTime;
            _lastFrameArchiveTime = archiveTime;
        }

        /// <summary>
        /// Same record.cgi endpoint as the fragment query, but with action=playBack; both times go
        /// through the shared helper's device offset.
        /// </summary>
        private Stream OpenPlaybackStream (DateTime beginTime, DateTime endTime)
        {
            var deviceBeginTime = _deviceTimeHelper.FormatDeviceTime (beginTime);
            var deviceEndTime = _deviceTimeHelper.FormatDeviceTime (endTime);

            // Note: URI part names are case sensitive
            var uri =
                $"/cgi-bin/record.cgi?userName={Uri.EscapeDataString (ConParams.Login ?? string.Empty)}" +
                $"&password={Uri.EscapeDataString (ConParams.Password ?? string.Empty)}" +
                "&action=playBack" +
                $"&cameraID={ConParams.ChannelNum}" +
                $"&startTime={deviceBeginTime}" +
                $"&endTime={deviceEndTime}";

            var request = new RequestSettings (ConParams, uri);
            var webRequest = WebRequestFactory.CreateWebRequest (request);
            var response = webRequest.GetResponse ();
            var stream = response.GetResponseStream ();
            return stream;
        }

        private static MultipartBorderParser CreateBorderParser (Stream stream)
        {
            // The playback body is split into parts at this boundary marker.
            var border = Encoding.UTF8.GetBytes ("--myboundary");
            var parser =
                new MultipartBorderParser
                    (stream, ClientInfo.HeaderTerminator, border, IncomingBorder.First);
            return parser;
        }
    }
}
