/*
 * Streams H.264 video from an HTTP camera. The concrete class checks with GetMultimedia.cgi that
 * the chosen channel reports Mode h264, builds a GetStream.cgi URL and then lets the base class
 * open a VideoStreamReader on it. The base class feeds every video chunk into one FrameAssembler3,
 * which raises OnFrameAssembled with each frame. Motion chunks go to a MotionDetectionPoller.
 * StartStreams must fill Host, Port, Path and ContentBase before the base StartStreams runs, and
 * Initialize needs the reader that StartStreams creates. A static helper pushes resolution and
 * frame rate to the camera through SetMultimedia.cgi.
 */
using Basic.Data;
using System;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Windows;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using ConnectionParameters = Gardalor.RealTimeFrameProviding.ConnectionParameters;
using SubStreamParameters = Gardalor.RealTimeFrameProviding.SubStreamParameters;
using VdgStreamType = MideDor.DevCon.Vidigi.Basic.Video.VdgStreamType;

namespace MideDor
{
    /// <summary>
    /// Runs the shared pipeline: reader chunks go either to the frame assembler or to the motion
    /// poller, and other chunks are dropped.
    /// </summary>
    public abstract class CameraStreamBase3 : FrameProviderBase9
    {
        /// <summary>
        /// Built in Initialize, not in the constructor, so video chunks must not arrive before
        /// Initialize has run.
        /// </summary>
        private FrameAssembler3 frameAssembler;
        protected VideoStreamReader VideoReader;
        protected AudioHeader Session;
        protected MotionDetectionPoller MotionDetector;
        /// <summary>
        /// Holds the camera's answer to the enable request, so motion chunks are forwarded only if
        /// the camera accepted it.
        /// </summary>
        private bool isMotionDetectionEnabled;
        /// <summary>
        /// One codec context per stream instance, passed to every Submit call.
        /// </summary>
        private readonly IFrameContext frameContext = new H264VideoCodec(false);

        protected CameraStreamBase3(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        /// <summary>
        /// Reads Host, Port and ContentBase as they are on entry, so a derived class must set them
        /// before calling this.
        /// </summary>
        protected override bool StartStreams()
        {
            // Both branches pass the same byte array. Only the requested stream type depends on
            // the sound setting.
            if (conParams.IsSoundOn)
            {
                VideoReader = new VideoStreamReader(CameraCredentials, Host, Port, ContentBase, conParams.IsNarrow,
                    VdgStreamType.VideoAndAudio, new byte[] {0x1, 0x3, 0x2});
            }
            else
            {
                VideoReader = new VideoStreamReader(CameraCredentials, Host, Port, ContentBase, conParams.IsNarrow,
                    VdgStreamType.VideoOnly, new byte[] {0x1, 0x3, 0x2});
            }

            // A new poller is created on every start, wired to the base class's motion-start and
            // motion-end callbacks.
            MotionDetector = new MotionDetectionPoller(CameraCredentials, Host, Port,
                new Action<System.Windows.Rect[]>(OnMotionDetected), new Action(OnMotionEnded));
            isMotionDetectionEnabled = MotionDetector.EnableMotionDetection();
            // The start result of the reader is this provider's success value. The motion enable
            // result does not affect it.
            return VideoReader.Start();
        }

        protected override void StopStreams()
        {
            try
            {
                // The null check makes a second stop, or a stop before any start, do nothing.
                if (VideoReader != null)
                {
                    VideoReader.Stop();
                    VideoReader = null;
                }
            }
            catch (Exception)
            {
                // Drops the reference even when Stop throws, so the next start builds a fresh
                // reader. The bare throw keeps the original stack trace.
                VideoReader = null;
                throw;
            }
        }

        /// <summary>
        /// Dereferences VideoReader, which in these classes only StartStreams assigns, so it
        /// depends on StartStreams having run first.
        /// </summary>
        protected override void Initialize()
        {
            frameAssembler = new FrameAssembler3(ReferencedBytes);
            frameAssembler.FrameReceived += new Action<RawVideoFrame>(OnFrameAssembled);
            // Handlers are passed in the order video, audio, aux, motion.
            VideoReader.SetHandlers(new Action<ByteDataChunk>(OnVideoData), new Action<ByteDataChunk>(OnAudioData),
                new Action<ByteDataChunk>(OnAuxData), new Action<ByteDataChunk>(OnMotionData));
        }

        private void OnVideoData(ByteDataChunk chunk)
        {
            frameAssembler.Submit(chunk, true, frameContext);
        }

        /// <summary>
        /// Audio and aux chunks are accepted and ignored.
        /// </summary>
        private void OnAudioData(ByteDataChunk chunk)
        {
        }

        private void OnAuxData(ByteDataChunk chunk)
        {
        }

        private void OnMotionData(ByteDataChunk chunk)
        {
            // Both the user setting and the camera's acceptance are required. If either is off,
            // the chunk is discarded.
            if (!conParams.IsCamMDEnabled || !isMotionDetectionEnabled)
                return;
            MotionDetector.NotifyMotion(new ChunkSegment(chunk.Buffer, chunk.BeginOffset, chunk.Length));
        }
    }

    public class H264CameraStream : CameraStreamBase3
    {
        public H264CameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override bool StartStreams()
        {
            // Falls back to the whole address as the host if the helper yields no separate IP
            // part.
            Host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.PureIpAddress,
                conParams.Address);
            // Passes "80" as the port fallback. int.Parse throws if the resulting text is not an
            // integer.
            Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address,
                Basic.Utils.Network.AddressPart.PortNumber, "80"));
            // For any other stream type, Path is not assigned here and keeps its earlier value.
            if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
                Path = GetPrimaryPath();
            else if (subParams.StreamType == Gardalor.StreamTypes.OptionalStream)
                Path = GetSecondaryPath();
            // A non-H.264 channel gives a null path, so start fails without opening a reader.
            if (string.IsNullOrEmpty(Path))
                return false;
            ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);
            return base.StartStreams();
        }

        protected override string GetPrimaryPath()
        {
            return GetStreamPath("0");
        }

        protected override string GetSecondaryPath()
        {
            return GetStreamPath("1");
        }

        private string GetStreamPath(string channel)
        {
            // The query uses conParams.Address as entered, not the split Host and Port.
            var response = HttpHelper3.GetResponse(CameraCredentials,
                string.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, channel));
            Logger.Write("Определение типа кодека." + Environment.NewLine + "Запрос: " +
                         string.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, channel) +
                         Environment.NewLine + "Ответ:" + Environment.NewLine + response);
            // Keeps only the Mode value that the parser extracts between '=' and '<'.
            response = TextParser.ExtractBetweenChars(response, "Mode", new char[] {'='}, new char[] {'<'});
            // The comparison ignores case, so "H264" also matches.
            if (response.ToLower() != "h264")
                return null;
            return "/GetStream.cgi?Video=" + channel;
        }

        /// <summary>
        /// Uses its own credentials from Login and Password, not the instance's CameraCredentials,
        /// so it can run without a stream object.
        /// </summary>
        public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
        {
            var credentials = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
            string host = NetworkAddressHelper.GetAddressPart(conParams.Address,
                Basic.Utils.Network.AddressPart.PureIpAddress, conParams.Address);
            var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address,
                Basic.Utils.Network.AddressPart.PortNumber, "80"));
            string channel = null;
            // Maps the main stream to channel 0 and the optional stream to channel 1, matching
            // GetPrimaryPath and GetSecondaryPath.
            if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
                channel = "CH=0";
            else if (subParams.StreamType == Gardalor.StreamTypes.OptionalStream)
                channel = "CH=1";
            // Resolution is sent only when the camera's own setting is not to be kept. The
            // response is logged but not checked.
            if (!subParams.IsUsingCamResolutionSetting)
            {
                var resolution = ResolutionFormatter.Format(subParams.VideoResolution);
                var resolutionResponse = HttpHelper3.GetResponse(credentials,
                    string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", host, port, channel,
                        resolution));
                Logger.Write("Смена разрешения." + Environment.NewLine + "Запрос: " +
                             string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", host, port,
                                 channel, resolution) + Environment.NewLine +
                             "Ответ:" + Environment.NewLine + resolutionResponse);
            }

            // When the camera's frame rate is kept, the method ends here, after any resolution
            // change.
            if (subParams.IsUsingCamFrameRateSetting)
                return;
            var frameRateResponse = HttpHelper3.GetResponse(credentials,
                String.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", host, port, channel,
                    subParams.LiveFrameRate));
            Logger.Write("смена фпс." + Environment.NewLine + "Запрос: " +
                         string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", host, port, channel,
                             subParams.LiveFrameRate) + Environment.NewLine +
                         "Ответ:" + Environment.NewLine + frameRateResponse);
        }
    }
}
