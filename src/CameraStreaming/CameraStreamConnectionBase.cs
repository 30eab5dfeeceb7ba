/*
 * Opens a camera stream in two stages and then feeds the reader's output to the frame pipeline. If
 * camera motion detection is enabled, a MotionDetector is started first, and a failed start aborts
 * the open. A VideoStreamReader is then connected for video only, or for video and audio when
 * sound is on. PlaybackLoop hands the reader four callbacks: video bytes go to FrameWriter, audio
 * frames are discarded, audio info is stored, and motion chunks go to the detector. OpenStream
 * must succeed before PlaybackLoop runs, and ClearSources disconnects and drops the reader.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Novus.Models.Video;
using StreamHelpers;

namespace CameraStreaming
{
    public abstract class CameraStreamConnectionBase : HttpFrameConnectionBase
    {
        /* Fields */
        protected VideoStreamReader MainStream;
        /// <summary>
        /// Replaced with a new segment over the payload each time OnAudioInfo receives a non-empty
        /// block.
        /// </summary>
        protected ByteSegment AudioInfo;
        protected MotionDetector MotionDetector;
        /// <summary>
        /// Holds the result of MotionDetector.Start so that OnMotionData can drop chunks when the
        /// detector never started.
        /// </summary>
        private bool isMotionDetectorStarted;

        /* Methods */
        public CameraStreamConnectionBase(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters) { }
        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            // The base result is ignored; the motion detector start and the reader connect decide
            // what this method returns.
            base.OpenStream(cancellationToken);
            if (this.DeviceSettings.IsCamMDEnabled)
            {
                this.MotionDetector = new MotionDetector(
                    this.Credentials,
                    this.Host,
                    this.Port,
                    base.RaiseMotionRegions,
                    base.RaiseMotionReset
                );
                this.isMotionDetectorStarted = this.MotionDetector.Start();
                if (!this.isMotionDetectorStarted)
                {
                    // Returning here leaves MainStream unassigned, so on a first open it is still
                    // null when ClearSources runs.
                    return false;
                }
            }
            // Both branches build the same reader and differ only in the requested stream type.
            if (DeviceSettings.IsSoundOn)
            {
                MainStream = new VideoStreamReader(
                    Credentials,
                    Host,
                    Port,
                    StreamUrl,
                    DeviceSettings.IsNarrow,
                    VdgStreamType.VideoAndAudio,
                    new byte[] { 4 }
                );
            }
            else
            {
                MainStream = new VideoStreamReader(
                    Credentials,
                    Host,
                    Port,
                    StreamUrl,
                    DeviceSettings.IsNarrow,
                    VdgStreamType.VideoOnly,
                    new byte[] { 4 }
                );
            }
            return MainStream.Connect();
        }
        protected override void ClearSources()
        {
            try
            {
                if (MainStream != null)
                {
                    MainStream.Disconnect();
                    // Nulling the field after Disconnect makes a second ClearSources call a no-op.
                    MainStream = null;
                }
            }
            catch (Exception)
            {
                // The reference is dropped even when Disconnect throws, so a later call does not
                // try to disconnect the same reader again.
                MainStream = null;
                throw;
            }
        }
        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            // Needs the MainStream created by OpenStream; calling this first would dereference
            // null.
            MainStream.ReadFrames(
                new Action<byte[]>(this.OnVideoFrame),
                new Action<byte[]>(this.OnAudioFrame),
                new Action<byte[]>(this.OnAudioInfo),
                new Action<byte[]>(this.OnMotionData),
                cancellationToken
            );
        }
        private void OnVideoFrame(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                // A null or empty video payload throws instead of being skipped.
                throw new Exception("Parser returned empty array");
            }
            FrameWriter.Write(data, 0, data.Length);
        }
        /// <summary>
        /// Audio frames are accepted and discarded; only audio info is kept.
        /// </summary>
        private void OnAudioFrame(byte[] data)
        {
        }
        private void OnAudioInfo(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new Exception("Parser returned empty array");
            }
            AudioInfo = new ByteSegment(data, 0, data.Length);
        }
        private void OnMotionData(byte[] data)
        {
            // This guard runs before the empty check, so any payload, even an empty one, is
            // dropped silently while detection is off or failed to start.
            if (!DeviceSettings.IsCamMDEnabled || !isMotionDetectorStarted)
            {
                return;
            }
            if (data == null || data.Length == 0)
            {
                throw new Exception("Parser returned empty array");
            }
            MotionDetector.ProcessChunk(new MotionChunk(data, 0, data.Length));
        }
    }
}
