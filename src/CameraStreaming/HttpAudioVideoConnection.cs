/*
 * Connects to a device over HTTP and turns only its audio into sound frames. OpenStream derives
 * the host, port and a fixed request path from the device address, then connects a
 * VideoStreamReader for video only or for video and audio, depending on the sound setting.
 * PlaybackLoop passes null for the video and motion callbacks, so only audio frames and audio info
 * reach this class. OnAudioInfo stores the latest info block. OnAudioFrame reads the codec type,
 * sample rate, sample size and channel count from that block to build a PCM, IMA or G.711 u-law
 * frame, which it prepares and pushes.
 */
using System;
using System.Threading;
using System.Windows;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Novus.Models.Video;
using StreamHelpers;

namespace CameraStreaming
{
    public class HttpAudioVideoConnection : FrameDispatcher
    {
        /* Fields */
        protected VideoStreamReader VideoStream;
        /// <summary>
        /// Decoding in OnAudioFrame relies on the block most recently stored by OnAudioInfo.
        /// </summary>
        protected ByteSegment AudioInfo;

        /* Methods */
        public HttpAudioVideoConnection(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters) { }
        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            // The third argument is the fallback, so the full address string becomes the host when
            // no IP part can be taken from it.
            this.Host = NetworkAddressHelper.GetAddressPart(this.DeviceSettings.Address, AddressPart.Ip, this.DeviceSettings.Address);
            // Falls back to "80"; int.Parse throws if the extracted port text is not numeric.
            this.Port = int.Parse(NetworkAddressHelper.GetAddressPart(this.DeviceSettings.Address, AddressPart.Port, "80"));
            this.RequestPath = "/GetStream.cgi?Audio=0";
            this.StreamUrl = string.Format("http://{0}:{1}{2}", this.Host, this.Port, this.RequestPath);
            if (DeviceSettings.IsSoundOn)
            {
                VideoStream = new VideoStreamReader(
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
                VideoStream = new VideoStreamReader(
                    Credentials,
                    Host,
                    Port,
                    StreamUrl,
                    DeviceSettings.IsNarrow,
                    VdgStreamType.VideoOnly,
                    new byte[] { 4 }
                );
            }
            // The connect result is the result of OpenStream.
            return VideoStream.Connect();
        }
        protected override void ClearSources()
        {
            try
            {
                if (VideoStream != null)
                {
                    VideoStream.Disconnect();
                    // Clearing the field after Disconnect makes a repeated ClearSources call do
                    // nothing.
                    VideoStream = null;
                }
            }
            catch (Exception)
            {
                // Dropped before rethrowing so a broken reader is not disconnected a second time.
                VideoStream = null;
                throw;
            }
        }
        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            // The null video and motion callbacks mean this connection delivers audio only.
            VideoStream.ReadFrames(
                null,
                new Action<byte[]>(this.OnAudioFrame),
                new Action<byte[]>(this.OnAudioInfo),
                null,
                cancellationToken
            );
        }
        private void OnAudioFrame(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                // Empty audio frames are skipped silently rather than raising an error.
                return;
            }
            int sampleRate;
            // Maps the stored rate code to hertz, for example _22_5K to 22050; any other code
            // throws and the frame is not pushed.
            switch ((ucAudioRate)AudioInfo.SampleRate)
            {
                case ucAudioRate._8K:
                    sampleRate = 8000;
                    break;
                case ucAudioRate._16K:
                    sampleRate = 16000;
                    break;
                case ucAudioRate._22_5K:
                    sampleRate = 22050;
                    break;
                case ucAudioRate._32K:
                    sampleRate = 32000;
                    break;
                case ucAudioRate._44_1K:
                    sampleRate = 44100;
                    break;
                case ucAudioRate._48K:
                    sampleRate = 48000;
                    break;
                default:
                    throw new Exception("Unknown sampling frequency");
            }
            Gardalor.Frames.Sound.RawSoundFrame rawSoundFrame = null;
            // Codec 1 builds a PCM frame from the decoded rate, the sample size, the channel count
            // and the BittyByLittle bit order.
            if (AudioInfo.CodecType == 1)
            {
                rawSoundFrame = new Gardalor.Frames.Sound.RawPCMFrame(
                    ReferenceDataBuilder.Build(data),
                    sampleRate,
                    (int)AudioInfo.SampleSize,
                    (int)AudioInfo.ChannelCount,
                    Gardalor.Frames.Sound.GBitOrder.BittyByLittle
                );
            }
            else
            {
                if (AudioInfo.CodecType == 4)
                {
                    // Codec 4 always throws.
                    throw new Exception("MSAdpcm Code not realized");
                }
                if (AudioInfo.CodecType == 5)
                {
                    rawSoundFrame = new Gardalor.Frames.Sound.RawIMAFrame(
                        ReferenceDataBuilder.Build(data),
                        sampleRate,
                        (int)AudioInfo.SampleSize,
                        (int)AudioInfo.ChannelCount,
                        Gardalor.Frames.Sound.GBitOrder.BittyByLittle
                    );
                }
                else if (AudioInfo.CodecType == 2)
                {
                    // The G.711 u-law frame takes only the data; the rate, sample size and channel
                    // count are not passed.
                    rawSoundFrame = new Gardalor.Frames.Sound.RawG711UFrame(ReferenceDataBuilder.Build(data));
                }
                else
                {
                    // Any other codec value throws, with the value in the message.
                    throw new Exception("Unknown type of audio codec: " + AudioInfo.CodecType.ToString());
                }
            }
            // Each frame is prepared before it is pushed.
            FrameDispatcher.PrepareFrame(rawSoundFrame);
            PushFrame(rawSoundFrame);
        }
        private void OnAudioInfo(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                // An empty info block is ignored, so the previous AudioInfo stays in effect.
                return;
            }
            AudioInfo = new ByteSegment(data, 0, data.Length);
        }
        /// <summary>
        /// Both paths return null because OpenStream builds the request path and URL itself.
        /// </summary>
        protected override string GetRequestPath() => null;
        protected override string GetAlternateRequestPath() => null;
    }
}
