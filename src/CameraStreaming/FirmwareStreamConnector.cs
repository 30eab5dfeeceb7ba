/*
 * Opens a camera firmware stream by working out the HTTP port and the stream path, then hands each
 * received frame to the parser after dropping a 4-byte prefix. OpenStream first parses the port
 * from the address, but the path getters it calls then probe TCP 10081 and overwrite httpPort with
 * 10081 or 10080, all before the base class opens the stream. The static ApplyCameraSettings works
 * apart from any instance and sends resolution, frame rate and bitrate to the camera as HTTP GET
 * requests. It sends each one only when the stream is not set to keep the camera's own value.
 */
namespace CameraStreaming
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading; 
    using StreamHelpers;
    using Gardalor.RealTimeFrameProviding;
    using Basic.Utils.Network;

    public class FirmwareStreamConnector : FirmwareStreamBase
    {
        public FirmwareStreamConnector(ConnectionParameters param, SubStreamParameters subParam) : base(param, subParam)
        {
            // The host part of the address is used, or the whole address when it has no separable
            // host part.
            ip = NetworkAddressHelper.GetPart(param.Address, AddressPart.Host, param.Address);
            isInitialized = false;
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            // The port defaults to "80" when the address names none, and int.Parse throws if the
            // port text is not numeric.
            httpPort = int.Parse(NetworkAddressHelper.GetPart(DeviceSettings.Address, AddressPart.Port, "80"));
            // For stream types other than Recording or Viewing, neither getter runs, so no probe
            // happens, streamPath keeps its earlier value and httpPort keeps the parsed port.
            if (subStreamParams.StreamType == Gardalor.StreamTypes.Recording)
                streamPath = GetPrimaryStreamPath();
            else if (subStreamParams.StreamType == Gardalor.StreamTypes.Viewing)
                streamPath = GetSecondaryStreamPath();

            return base.OpenStream(cancellationToken);
        }

        protected override void OnFrameReceived(byte[] userBuffer, bool isVarLengthFrameAvailable)
        {
			if (userBuffer == null || userBuffer.Length == 0)
                return;

            // The first four bytes of each frame are skipped and only the rest is parsed; null or
            // empty buffers never reach this point.
            frameParser.Parse(userBuffer, 4, userBuffer.Length - 4);
        }

        /// <summary>
        /// Each path getter probes the port first, so asking for a path also resets httpPort.
        /// </summary>
        protected override string GetPrimaryStreamPath()
        {
            DetectHttpPort();
            return "/0";
        }

        protected override string GetSecondaryStreamPath()
        {
            DetectHttpPort();
            return "/1";
        }

        /// <summary>
        /// A successful TCP connect to 10081 selects that port; a socket error or any other
        /// exception selects 10080 instead.
        /// </summary>
        private void DetectHttpPort()
        {
            TcpClient client = null;
            try
            {
                client = SocketFactory.CreateTcpClient(DeviceSettings.IsNarrow, DeviceSettings.IsIpv6Enabled);
                client.Connect(ip, 10081);
                client.Close();
                httpPort = 10081;
            }
            catch (SocketException)
            {
                Logger.Log("Failed to open port 10081, maybe another firmware or port is closed, try 10080");
                httpPort = 10080;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "sgdghfgjfkjgdhkyeq");
                httpPort = 10080;
            }
            finally
            {
                client?.Close();
            }
        }

        /// <summary>
        /// Recording uses the "primary" side with five bitrate steps, and every other stream type
        /// uses "secondary" with four. minSart and maxStart are indexes into bits that mark the
        /// ends of the compression scale.
        /// </summary>
        public static void ApplyCameraSettings(ConnectionParameters param, SubStreamParameters subParam)
        {
            var credentials = new System.Net.NetworkCredential(param.Login, param.Password);
            var ip = NetworkAddressHelper.GetPart(param.Address, AddressPart.Host, param.Address);
            var port = int.Parse(NetworkAddressHelper.GetPart(param.Address, AddressPart.Port, "80"));
            string reply = null, udriver = null, side = null;
            int[]? bits = null;
            int minSart, maxStart;

            if (subParam.StreamType == Gardalor.StreamTypes.Recording)
            {
                side = "primary";
                bits = new[] { 2048, 4096, 8192, 12288, 16384 };
                minSart = 0;
                maxStart = 4;
            }
            else
            {
                side = "secondary";
                bits = new[] { 1024, 2048, 4096, 6144 };
                minSart = 0;
                maxStart = 3;
            }

            if (!subParam.IsUsingCamResolutionSetting)
            {
                var resolutionEnumKey = CameraFormatConverter.ToCameraResolution(subParam.VideoResolution);
                var splitter = resolutionEnumKey.IndexOf("x");
                // The width runs from index 3 up to the 'x' and the height is everything after it,
                // so "abc640x480" gives 640 and 480; a key with no 'x' makes Substring throw.
                var width = int.Parse(resolutionEnumKey.Substring(3, splitter - 3));
                var height = int.Parse(resolutionEnumKey.Substring(splitter + 1, resolutionEnumKey.Length - splitter - 1));

                // This default is kept whenever no band below matches. For example, 1024x600 fails
                // the 1024–1279 band, which needs a height of at least 768, and 640x360 falls
                // short of the 368 minimum.
                var destinationResolution = "104858800";

                // The bands are checked in order and the first match wins, so 1280x720 lands in
                // the 1280–1599 / 720–959 band.
                if (width >= 160 && width < 256 && height >= 112 && height < 144) destinationResolution = "10485872";
                else if (width >= 256 && width < 320 && height >= 144 && height < 192) destinationResolution = "16777360";
                else if (width >= 256 && width < 320 && height >= 192) destinationResolution = "16777408";
                else if (width >= 320 && width < 480 && height >= 176 && height < 240) destinationResolution = "20971696";
                else if (width >= 320 && width < 480 && height >= 240 && height < 272) destinationResolution = "20971760";
                else if (width >= 480 && width < 640 && height >= 272 && height < 368) destinationResolution = "31457552";
                else if (width >= 480 && width < 640 && height >= 368 && height < 480) destinationResolution = "31457648";
                else if (width >= 640 && width < 800 && height >= 368 && height < 480) destinationResolution = "41943408";
                else if (width >= 640 && width < 800 && height >= 480 && height < 592) destinationResolution = "41943520";
                else if (width >= 800 && width < 1024 && height >= 480 && height < 592) destinationResolution = "52429280";
                else if (width >= 800 && width < 1024 && height >= 592 && height < 768) destinationResolution = "52429392";
                else if (width >= 1024 && width < 1280 && height >= 768) destinationResolution = "67109632";
                else if (width >= 1280 && width < 1600 && height >= 720 && height < 960) destinationResolution = "83886800";
                else if (width >= 1280 && width < 1600 && height >= 960 && height < 1200) destinationResolution = "83887040";
                else if (width >= 1600 && height >= 1200) destinationResolution = "104858800";

                // param.Address goes into the URL as given, port included, and the reply is only
                // logged, never checked.
                udriver = string.Format("http://{0}/goform/audio_video?cmd=set&channel=0&video.{1}.resolution={2}", param.Address, side, destinationResolution);
                reply = HttpHelper2.SendGetRequest(credentials, udriver);

                Logger.Log("Change permission." + Environment.NewLine + "Request: " + udriver + Environment.NewLine + "Answer: " + Environment.NewLine + reply);
            }

            if (!subParam.IsUsingCamFrameRateSetting)
            {
                // LiveFrameRate is written with its default string form.
                udriver = string.Format("http://{0}/goform/audio_video?cmd=set&channel=0&video.{1}.framerate={2}", param.Address, side, subParam.LiveFrameRate);
                reply = HttpHelper2.SendGetRequest(credentials, udriver);
                Logger.Log("Shift FPS." + Environment.NewLine + "Request: " + udriver + Environment.NewLine + "Answer: " + Environment.NewLine + reply);
            }

            if (!subParam.IsUsingCamCompressionSetting)
            {
                // Integer math, linear from bits[maxStart] at the range minimum to bits[minSart] at
                // the range maximum; a zero-width range gives bits[minSart].
                var compressionWidth = subParam.CompressionRange.MaxValue - subParam.CompressionRange.MinValue;
                var rateToSet = compressionWidth == 0 ? bits[minSart] : bits[maxStart] - (subParam.CompressionLevel - subParam.CompressionRange.MinValue) * (bits[maxStart] - bits[minSart]) / compressionWidth;

                // For Recording with range 0..100 and level 50: 16384 - 50*14336/100 = 9216, which
                // is closest to 8192. A level outside the range extrapolates past both ends, but
                // the search below still picks a member of bits.
                int bitToSet = bits[0];

                int lastDif = Math.Abs(bits[0] - rateToSet);
                for (int i = 0; i < bits.Length; i++)
                {
                    int dif = Math.Abs(bits[i] - rateToSet);
                    // The strict comparison keeps the earlier, smaller value on a tie, so 10240,
                    // which is equally far from 8192 and 12288, resolves to 8192.
                    if (lastDif > dif)
                    {
                        bitToSet = bits[i];
                        lastDif = dif;
                    }
                }

                udriver = string.Format("http://{0}/goform/audio_video?cmd=set&channel=0&video.{1}.bitrate={2}", param.Address, side, bitToSet);
                reply = HttpHelper2.SendGetRequest(credentials, udriver);
                Logger.Log("Change compression." + Environment.NewLine + "Request: " + udriver + Environment.NewLine + "Answer: " + Environment.NewLine + reply);
            }
        }
    }
}
