/*
 * Receives a camera's stream over RTSP and turns video and audio payloads into frames. OpenStream
 * creates an RTSP client and connects it. The client requests audio as well as video only when
 * sound is on in the device settings. PlaybackLoop then starts reception, and the client calls
 * OnVideoData and OnAudioData for each payload. Video payloads are split into units and appended
 * to the frame assembler. Audio payloads are decoded by the codec name the client reports, and the
 * frame is dispatched and raised. ClearSources frees the client, so a later OpenStream starts with
 * a new one.
 */
using System;
using System.Threading;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;
namespace CameraStreaming
{
    /// <summary>
    /// Receive RTP video stream
    /// </summary>
    public abstract class CameraStreamBase : StreamSourceBase
    {
        #region Constructors
        /// <summary>
        /// Abstract RTP receiving process
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="sbp"></param>
        public CameraStreamBase(ConnectionParameters parameters, SubStreamParameters sbp)
          : base(parameters, sbp)
        {
        }
        #endregion
        /// <summary>
        /// OpenStream sets this field and ClearSources clears it. PlaybackLoop and OnAudioData use
        /// it, so they depend on OpenStream having run first.
        /// </summary>
        private IRtspClient rtspClient;
        /// <summary>
        /// When Push returns null, the G.711 payload produces no frame yet.
        /// </summary>
        protected FixedBlockBuffer G711Decoder = new FixedBlockBuffer(RawG711UFrame.Granularity());
        protected override bool OpenStream(CancellationToken stop)
        {
            // The result of the base setup is not used, so the outcome depends only on building
            // and connecting the client.
            base.OpenStream(stop);
            try
            {
                if (DeviceSettings.IsSoundOn)
                {
                    rtspClient = new RtspClient2(DeviceSettings.Login, DeviceSettings.Password,
                                                            RtspStreamType.VideoAndAudio, host, port, path, DeviceSettings.IsNarrow, DeviceSettings.IsIpv6Enabled);
                }
                else
                {
                    rtspClient = new RtspClient2(DeviceSettings.Login, DeviceSettings.Password,
                                                            RtspStreamType.VideoOnly, host, port, path, DeviceSettings.IsNarrow, DeviceSettings.IsIpv6Enabled);
                }
                // The result of Connect is returned directly. An exception from constructing or
                // connecting the client is caught below, logged with its details and turned into
                // false.
                return rtspClient.Connect();
            }
            catch (Exception exception)
            {
                StreamHelpers.Logger.WriteLine(string.Format("Unsuccessful establishment of a camera with a camera. \n{0}", exception.ToString()));
                return false;
            }
        }
        protected override void ClearSources()
        {
            if (rtspClient != null)
            {
                rtspClient.Free();
                // Nulling the field lets ClearSources run again without calling Free on the same
                // client twice.
                rtspClient = null;
            }
        }
        protected override void PlaybackLoop(CancellationToken stop)
        {
            // Needs the client that OpenStream created. Each handler gets a payload together with
            // its marker bit.
            rtspClient.StartReceive(OnVideoData, OnAudioData);
        }
        private void OnVideoData(byte[] data, bool markerBit)
        {
            if (data == null || data.Length == 0) return;
            // The converter returns a list of byte arrays. An empty list appends nothing to the
            // assembler.
            var parsedData = Converter.ConvertH264ToH265Parsing(data, StreamHelpers.VideoFormatHelper.GetEncodingName(VideoStreamFormats.H264));
            if (parsedData.Count > 0)
            {
                // Every unit except the last is appended with the marker false, so only the final
                // unit carries markerBit. For example, three units append false, false, then
                // markerBit.
                for (var i = 0; i < parsedData.Count - 1; i++)
                {
                    frameAssembler.Append(parsedData[i], 0, parsedData[i].Length, false, frameHandler, ref frameState);
                }
                frameAssembler.Append(parsedData[parsedData.Count - 1], 0, parsedData[parsedData.Count - 1].Length, markerBit, frameHandler, ref frameState);
            }
        }
        private void OnAudioData(byte[] data, bool markerBit)
        {
            if (data == null || data.Length == 0) return;
            // The codec data starts with a 4-byte length read in platform byte order by
            // BitConverter. That many bytes of UTF-8 codec name follow, then the parameter text.
            // With a length of 9, bytes 4 to 12 hold the name and the parameters start at byte 13.
            var sizeLength = BitConverter.ToInt32(rtspClient.GetAudioCodecData().Data, 0);
            var encodeAudioType = System.Text.Encoding.UTF8.GetString(rtspClient.GetAudioCodecData().Data, 4, sizeLength).Trim();
            RawSoundFrame frame = null;
            // Codec names are compared case-insensitively against each supported format.
            if (string.Compare(encodeAudioType, EncodingFormats.MPEG4_GENERIC_AUDIO_RTP_PAYLOAD_FORMAT.ToString(), true) == 0)
            {
                var param = System.Text.Encoding.ASCII.GetString(rtspClient.GetAudioCodecData().Data, 4 + sizeLength, rtspClient.GetAudioCodecData().Data.Length - 4 - sizeLength);
                // The parameter text is searched for name=value; pairs. config is parsed as
                // hexadecimal, while SizeLength, IndexLength and IndexDeltaLength are decimal.
                // int.Parse throws if the extracted text is not a number.
                var config = int.Parse(TextParser.ExtractBetweenChars(param, "config", new[] { '=' }, new[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
                var sizeLen = int.Parse(TextParser.ExtractBetweenChars(param, "SizeLength", new[] { '=' }, new[] { ';' }));
                var indexLen = int.Parse(TextParser.ExtractBetweenChars(param, "IndexLength", new[] { '=' }, new[] { ';' }));
                var indexDeltaLen = int.Parse(TextParser.ExtractBetweenChars(param, "IndexDeltaLength", new[] { '=' }, new[] { ';' }));
                var bitrate = 0;
                // bitrate is optional: TryParse leaves it at 0 when the text cannot be parsed.
                int.TryParse(TextParser.ExtractBetweenChars(param, "bitrate", new[] { '=' }, new[] { ';' }), out bitrate);
                frame = new RawRTPAACFrame(ReferenceDataBuilder.CloneWithTime(data), config, indexDeltaLen, indexLen, sizeLen, bitrate);
            }
            else if (string.Compare(encodeAudioType, EncodingFormats.AUD_G711U.ToString(), true) == 0)
            {
                var newData = G711Decoder.Push(data);
                if (newData == null) return;
                frame = new RawG711UFrame(ReferenceDataBuilder.CloneWithTime(newData));
            }
            else if (string.Compare(encodeAudioType, EncodingFormats.AUD_G726_16KBPS.ToString(), true) == 0)
            {
                var param = System.Text.Encoding.ASCII.GetString(rtspClient.GetAudioCodecData().Data, 4 + sizeLength, rtspClient.GetAudioCodecData().Data.Length - 4 - sizeLength);
                // For G.726 the whole parameter text is parsed as a number and multiplied by 1000,
                // so "16" gives 16000.
                frame = new RawG726Frame(ReferenceDataBuilder.CloneWithTime(data), (int.Parse(param) * 1000), GBitOrder.FirstBitInCodeWordHaveHighDigits);
            }
            else if (string.Compare(encodeAudioType, EncodingFormats.AUD_GSM_AMR.ToString(), true) == 0)
            {
                frame = new RawGSMAMRFrame(ReferenceDataBuilder.CloneWithTime(data));
            }
            // The frame goes to the dispatcher before OnAudioFrame is raised with the same frame.
            StreamHelpers.FrameDispatcher.Dispatch(frame);
            OnAudioFrame(frame);
        }
    }
}
