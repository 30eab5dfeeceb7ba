/*
 * Plays an archived period from the device as a frame stream, one recorded fragment after another.
 * OpenStream caches the device time zone. PlaybackLoop then picks the fragment covering the
 * requested start, plays each fragment through PlayFragment, and fetches the list again when it
 * runs out. PlayFragment opens a PlaybackStream for the span in device-local time and feeds its
 * chunks to a decoder, whose frames reach OnFrameReceived. Frame timestamps are the fragment start
 * plus the wall-clock time between arrivals, kept in two fields shared by PlayFragment and
 * OnFrameReceived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage.Archive;
using Basic.Parsing.TransportLevel.Pattern;
using NalUnitValidator = H264VideoCodec;

// ReSharper disable once CheckNamespace
namespace Gardalor.IpDevices
{
    public class ArchivePlaybackStream3 : CameraStreamBase
    {
        private readonly DeviceTimeZoneProvider _timeZoneProvider;
        /// <summary>
        /// Supplies the start time and the fragment list, with
        /// ArchiveFragmentProvider7.GetArchiveFragments as its source of fragments.
        /// </summary>
        private readonly ArchivePlayTimeHelper<ArchiveFragment> _playTimeHelper;

        /// <summary>
        /// Wall-clock time of the last frame arrival, or of the fragment start. Together with
        /// _lastFrameTime it lets OnFrameReceived turn gaps between arrivals into timestamps.
        /// </summary>
        private DateTime _lastFrameArrivalTime;

        private DateTime _lastFrameTime;

        private TimeZoneInfo _deviceTimeZone;

        public ArchivePlaybackStream3(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
            : base(conParams, subParams)
        {
            _timeZoneProvider = new DeviceTimeZoneProvider(conParams, CgiCommandExecutorFactory.Create());
            ArchiveFragmentProvider7 fragmentSource = new ArchiveFragmentProvider7(conParams);
            _playTimeHelper = new ArchivePlayTimeHelper<ArchiveFragment>(subParams, fragmentSource.GetArchiveFragments);
        }

        protected override bool OpenStream(CancellationToken token)
        {
            // Must run before PlaybackLoop, which converts times using this zone.
            _deviceTimeZone = _timeZoneProvider.GetTimeZone();
            return true;
        }

        protected override void PlaybackLoop(CancellationToken token)
        {
            DateTime startTime = _playTimeHelper.GetActualStartTime();
            List<ArchiveFragment> fragments = _playTimeHelper.GetArchiveFragments();
            // Starts from the last fragment beginning at or before the start time. If none does,
            // playback starts at the first fragment.
            int lastOnStartFragment = Math.Max(0, fragments.FindLastIndex(v => v.StartTime <= startTime));

            // Example: with fragments starting at 10:00, 10:20 and 10:40 and a start time of
            // 10:25, the first PlayFragment covers 10:25 to the end of the second fragment. An
            // empty list gives index 0, which is not below Count, so nothing plays.
            while (!base.isRunning && !token.IsCancellationRequested && lastOnStartFragment < fragments.Count)
            {
                ArchiveFragment fragment = fragments[lastOnStartFragment];
                // Only the first fragment plays from the requested start; each later one starts at
                // its own beginning.
                PlayFragment(startTime, fragment.EndTime, token);

                lastOnStartFragment++;
                if (lastOnStartFragment < fragments.Count)
                {
                    startTime = fragments[lastOnStartFragment].StartTime;
                }
                else
                {
                    // When the list is exhausted it is fetched again, so playback continues with
                    // any fragments recorded since; the loop ends when nothing new was recorded.
                    DateTime playedUntil = fragment.EndTime;
                    _playTimeHelper.GetActualStartTime();
                    fragments = _playTimeHelper.GetArchiveFragments();
                    // Example: after playing until 11:00, a fetched fragment of 10:50–11:10
                    // resumes at 11:00, so the overlap is not replayed, while one starting at
                    // 11:05 resumes at 11:05. If no fragment ends after 11:00, playback stops.
                    lastOnStartFragment = fragments.FindIndex(v => v.EndTime > playedUntil);
                    if (lastOnStartFragment < 0)
                        break;
                    startTime = fragments[lastOnStartFragment].StartTime > playedUntil ? fragments[lastOnStartFragment].StartTime : playedUntil;
                }
            }
        }

        private void PlayFragment(DateTime startUtc, DateTime endUtc, CancellationToken token)
        {
            // Reset for each fragment, so the first frame is stamped startUtc plus the delay since
            // this point.
            _lastFrameArrivalTime = DateTime.UtcNow;
            _lastFrameTime = startUtc;

            // The device expects its own local time, so the UTC span is converted with the zone
            // cached by OpenStream.
            DateTime startTimeDeviceLocal = TimeZoneInfo.ConvertTimeFromUtc(startUtc, _deviceTimeZone);
            DateTime endTimeDeviceLocal = TimeZoneInfo.ConvertTimeFromUtc(endUtc, _deviceTimeZone);

            NalUnitValidator parsingCancellation = new NalUnitValidator(false);

            VideoStreamDecoder streamDataConverter = new VideoStreamDecoder(memoryManager);
            // A new decoder is created for each fragment, so the handler is attached once per
            // decoder.
            streamDataConverter.FrameReceived += OnFrameReceived;

            try
            {
                PlaybackStream playback = PlaybackStream.StartPlayback(ConParams, frameAssembler, startTimeDeviceLocal, endTimeDeviceLocal);

                // Chunks are read until the stream is stopped or cancelled. An
                // EndOfStreamException from opening or reading is treated as the fragment's end,
                // so PlaybackLoop moves on. Any other exception leaves PlaybackLoop.
                while (!base.isRunning && !token.IsCancellationRequested)
                {
                    ByteDataChunk data = playback.ReadChunk(token);
                    streamDataConverter.Submit(data, true, parsingCancellation);
                }
            }
            catch (EndOfStreamException)
            {
                // Достигнут конец потока
            }
        }

        /// <summary>
        /// Example: if the previous frame was stamped 10:25:00.000 and this one arrives 40 ms
        /// later, it is stamped 10:25:00.040. Timestamps therefore follow the arrival pace rather
        /// than any time carried in the stream.
        /// </summary>
        private void OnFrameReceived(RawFrame frame)
        {
            DateTime rawFrameArrivalTime = DateTime.UtcNow;
            TimeSpan timeSpan = rawFrameArrivalTime - _lastFrameArrivalTime;
            DateTime frameTime = _lastFrameTime + timeSpan;
            frame.TimeStamp = frameTime;
            base.PushFrame(frame);
            _lastFrameArrivalTime = rawFrameArrivalTime;
            _lastFrameTime = frameTime;
        }

        protected override void ClearSources()
        {
            // Ничего не делаем
        }
    }
}
