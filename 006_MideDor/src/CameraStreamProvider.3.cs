/*
 * Streams video from a camera through FrameProviderBase2, asking for "/0" for the primary stream
 * and "/2" for the secondary one. OpenStream takes the port from the address and then gets the
 * path. That path getter probes TCP port 10081 and sets the HTTP port to 10081 or 10080, and the
 * base class then opens the stream with it. The static SetCameraSettings sends separate HTTP GETs
 * for resolution, frame rate and bitrate when the camera's own values are not used. Its bitrate
 * tables differ by stream type, and its bitrate request also sets brtype=1.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Net;
using System.Net.Sockets;

public class CameraStreamProvider : FrameProviderBase2
{
    public CameraStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        this.cameraHost = NetworkAddressHelper.GetIpAddress(conParams.Address, Basic.Utils.Network.AddressPart.Address, conParams.Address);
        this._usesHttps = false;
    }

    protected override bool OpenStream()
    {
        // int.Parse throws on a non-numeric port part. For Primary and Secondary this port is then
        // replaced by the probe. For any other stream type queryString is left unchanged.
        this.cameraHttpPort = int.Parse(NetworkAddressHelper.GetIpAddress(this.conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        if (this.subParams.StreamType == StreamTypes.Primary)
        {
            this.queryString = this.GetPrimaryStreamRelativePath();
        }
        else if (this.subParams.StreamType == StreamTypes.Secondary)
        {
            this.queryString = this.GetSecondaryPath();
        }
        return base.OpenStream();
    }

    protected override string GetPrimaryStreamRelativePath()
    {
        this.ManageDependingOnFirmware();
        return "/0";
    }

    protected override string GetSecondaryPath()
    {
        this.ManageDependingOnFirmware();
        return "/2";
    }

    /// <summary>
    /// Connects to cameraHost on 10081 and closes the connection at once. Success keeps 10081. Any
    /// exception is logged and swallowed, and the code falls through to 10080, so the path getters
    /// never throw from here. The probe runs once for every path request.
    /// </summary>
    private void ManageDependingOnFirmware()
    {
        try
        {
            using (TcpClient client = SocketFactory.CreateDefaultTcpClient(this.conParams.IsNarrow, this.conParams.IsIpv6Enabled))
            {
                client.Connect(this.cameraHost, 10081);
                client.Close();
            }
            this.cameraHttpPort = 10081;
            return;
        }
        catch (SocketException)
        {
            Logger.WriteMessage("Не удалось открыть порт 10081, возможно другая прошивка или порт закрыт, пробуем 10080");
        }
        catch (Exception exception)
        {
            Logger.WriteException(exception, "sgdghfgjfkjgdhkyeq");
        }
        this.cameraHttpPort = 10080;
    }

    /// <summary>
    /// Only settings whose IsUsingCam…Setting flag is false are sent. Each one goes as its own
    /// authenticated GET to conParams.Address, and both the request and the response are logged.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string address = NetworkAddressHelper.GetIpAddress(conParams.Address, Basic.Utils.Network.AddressPart.Address, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetIpAddress(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        string response = null;
        string requestUrl = null;
        string streamString = null;
        int[] dataRate = null;
        int minIndex;
        int maxIndex = 0;
        // The tables run in ascending order. Primary spans 256 to 8192 over 13 entries, and
        // secondary spans 16 to 1536 over 10. minIndex and maxIndex are their ends.
        if (subParams.StreamType == StreamTypes.Primary)
        {
            streamString = "0";
            dataRate = new int[] { 0x100, 0x180, 0x200, 0x300, 0x400, 0x500, 0x600, 0x700, 0x800, 0xc00, 0x1000, 0x1800, 0x2000 };
            minIndex = 0;
            maxIndex = 12;
        }
        else
        {
            streamString = "";
            dataRate = new int[] { 0x10, 0x20, 0x40, 0x80, 0x100, 0x180, 0x200, 0x300, 0x400, 0x600 };
            minIndex = 0;
            maxIndex = 9;
        }
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string resolution = ResolutionFormatter.Format(subParams.VideoResolution);
            int separator = resolution.IndexOf("x");
            // The width starts at index 3 of the formatted resolution string and ends before the
            // first "x". The height is everything after it. A string without "x" makes Substring
            // throw.
            int width = int.Parse(resolution.Substring(3, separator - 3));
            int height = int.Parse(resolution.Substring(separator + 1, resolution.Length - separator - 1));
            string resolutionCode = "104858800";
            // Ranges are tested in order and the first match is sent. For example, 1280x720 fails
            // every earlier range and matches 1280 ≤ width < 1600 with 720 ≤ height < 960.
            // Unmatched sizes, such as a width under 160, send the default code.
            if ((((width >= 160) && (width < 0x100)) && (height >= 0x70)) && (height < 0x90))
            {
                resolutionCode = "10485872";
            }
            else if ((((width >= 0x100) && (width < 320)) && (height >= 0x90)) && (height < 0xc0))
            {
                resolutionCode = "16777360";
            }
            else if (((width >= 0x100) && (width < 320)) && (height >= 0xc0))
            {
                resolutionCode = "16777408";
            }
            else if ((((width >= 320) && (width < 480)) && (height >= 0xb0)) && (height < 0xf0))
            {
                resolutionCode = "20971696";
            }
            else if ((((width >= 320) && (width < 480)) && (height >= 0xf0)) && (height < 0x110))
            {
                resolutionCode = "20971760";
            }
            else if ((((width >= 480) && (width < 0x280)) && (height >= 0x110)) && (height < 0x170))
            {
                resolutionCode = "31457552";
            }
            else if ((((width >= 480) && (width < 0x280)) && (height >= 0x170)) && (height < 480))
            {
                resolutionCode = "31457648";
            }
            else if ((((width >= 0x280) && (width < 800)) && (height >= 0x170)) && (height < 480))
            {
                resolutionCode = "41943408";
            }
            else if ((((width >= 0x280) && (width < 800)) && (height >= 480)) && (height < 0x250))
            {
                resolutionCode = "41943520";
            }
            else if ((((width >= 800) && (width < 0x400)) && (height >= 480)) && (height < 0x250))
            {
                resolutionCode = "52429280";
            }
            else if ((((width >= 800) && (width < 0x400)) && (height >= 0x250)) && (height < 0x300))
            {
                resolutionCode = "52429392";
            }
            else if (((width >= 0x400) && (width < 0x500)) && (height >= 0x300))
            {
                resolutionCode = "67109632";
            }
            else if ((((width >= 0x500) && (width < 0x640)) && (height >= 720)) && (height < 960))
            {
                resolutionCode = "83886800";
            }
            else if ((((width >= 0x500) && (width < 0x640)) && (height >= 960)) && (height < 0x4b0))
            {
                resolutionCode = "83887040";
            }
            else if ((width >= 0x640) && (height >= 0x4b0))
            {
                resolutionCode = "104858800";
            }
            // The stream name from the block above is put into the video.{1} key. The address is
            // used as configured, not the parsed host.
            requestUrl = string.Format("http://{0}/goform/audio_video?cmd=set&channel=0&video.{1}.resolution={2}", conParams.Address, streamString, resolutionCode);
            response = CameraHttpClient.DoSimpleGetRequest(credential, requestUrl);
            Logger.WriteMessage("Смена разрешения." + Environment.NewLine + "Запрос: " + requestUrl + Environment.NewLine + "Ответ: " + Environment.NewLine + response);
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // LiveFrameRate is formatted straight into the URL, so whatever the caller set is what
            // the camera receives.
            requestUrl = string.Format("http://{0}/goform/audio_video?cmd=set&channel=0&video.{1}.framerate={2}", conParams.Address, streamString, subParams.LiveFrameRate);
            response = CameraHttpClient.DoSimpleGetRequest(credential, requestUrl);
            Logger.WriteMessage("Смена фпс." + Environment.NewLine + "Запрос: " + requestUrl + Environment.NewLine + "Ответ: " + Environment.NewLine + response);
        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            // Maps the compression level linearly from the top of the bitrate table span at the
            // range minimum to its bottom at the range maximum. Integer division truncates, and a
            // zero-width range gives the bottom.
            int compressionWidth = subParams.CompressionRange.MaxValue - subParams.CompressionRange.MinValue;
            // Example with the primary table, range 0..10 and level 3: 8192 - 3*(8192-256)/10 =
            // 8192 - 2380 = 5812. The search below then rounds this to 6144.
            int targetRate = compressionWidth == 0 ? dataRate[minIndex] : dataRate[maxIndex] - (subParams.CompressionLevel - subParams.CompressionRange.MinValue) * (dataRate[maxIndex] - dataRate[minIndex]) / compressionWidth;
            int bestRate = dataRate[0];
            int bestDifference = Math.Abs((int) (dataRate[0] - targetRate));
            // A nearest-value search over the table. Starting from entry 0 makes the first pass
            // compare it with itself. The strict comparison keeps the lower entry on ties, and
            // targets beyond either end resolve to that end.
            for (int i = 0; i < dataRate.Length; i++)
            {
                int difference = Math.Abs(dataRate[i] - targetRate);
                if (bestDifference > difference)
                {
                    bestRate = dataRate[i];
                    bestDifference = difference;
                }
            }
            // The same stream key is filled in twice, once for bitrate and once for brtype, both
            // in one request.
            requestUrl = string.Format("http://{0}/goform/audio_video?cmd=set&channel=0&video.{1}.bitrate={2}&video.{1}.brtype=1", conParams.Address, streamString, bestRate);
            response = CameraHttpClient.DoSimpleGetRequest(credential, requestUrl);
            Logger.WriteMessage("Смена компрессии." + Environment.NewLine + "Запрос: " + requestUrl + Environment.NewLine + "Ответ: " + Environment.NewLine + response);
        }
    }
}
