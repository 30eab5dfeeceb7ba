/*
 * Streams video from a camera through the packet frame provider and pushes resolution, frame-rate
 * and bitrate settings to it over HTTP. OpenStream first takes the port from the connection
 * address, then asks for the path for the stream type. Getting that path runs a TCP probe that
 * replaces the port with 10081 or 10080, so the probe's result is the port the base class opens.
 * Each received packet loses its first four bytes before it goes into StreamBuffer. The static
 * SetCameraSettings works on its own, sending one HTTP GET for each setting the camera is not left
 * to decide.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Net;
using System.Net.Sockets;

public class AltCameraStreamProvider : PacketFrameProviderBase
{
    public AltCameraStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        this.cameraHost = NetworkAddressHelper.GetIpAddress(conParams.Address, Basic.Utils.Network.AddressPart.Address, conParams.Address);
        this._usesHttps = false;
    }

    protected override bool OpenStream()
    {
        // int.Parse throws FormatException if the port part is not numeric. For Primary and
        // Secondary this value is overwritten by ManageDependingOnFirmware inside the path getter.
        // For any other stream type it stays, and queryString keeps whatever it held before.
        this.cameraHttpPort = int.Parse(NetworkAddressHelper.GetIpAddress(this.conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        switch (this.subParams.StreamType)
        {
            case StreamTypes.Primary:
                this.queryString = this.GetPrimaryStreamRelativePath();
                break;

            case StreamTypes.Secondary:
                this.queryString = this.GetSecondaryPath();
                break;
        }
        return base.OpenStream();
    }

    protected override void HandleReceivedData(byte[] data, bool flag)
    {
        // Null or empty packets are dropped. Otherwise the write starts at offset 4 and copies
        // Length - 4 bytes, so a 100-byte packet adds 96 bytes to the buffer.
        if ((data == null) || (data.Length == 0))
        {
            return;
        }
        this.StreamBuffer.Write(data, 4, data.Length - 4);
    }

    protected override string GetPrimaryStreamRelativePath()
    {
        this.ManageDependingOnFirmware();
        return "/0";
    }

    protected override string GetSecondaryPath()
    {
        this.ManageDependingOnFirmware();
        return "/1";
    }

    /// <summary>
    /// Picks the camera HTTP port with a blocking TCP connect to cameraHost on 10081. It runs on
    /// every call to either path getter, so each OpenStream makes one probe connection first.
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
            // This is reached only when Connect returned without throwing. The connection is
            // closed straight away, since only the fact that it opened matters.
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
        // Any exception is logged and not rethrown, so a failed probe falls back to 10080 and
        // OpenStream still goes on.
        this.cameraHttpPort = 10080;
    }

    /// <summary>
    /// Each block sends its request only when the matching IsUsingCam…Setting flag is false. The
    /// blocks run in order: resolution, frame rate, then bitrate. Every request is a plain HTTP GET
    /// carrying conParams.Login and conParams.Password, and the request and its response are
    /// written to the log.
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
        // Both bitrate tables are in ascending order. minIndex and maxIndex point at their first
        // and last entries, which mark the bottom and top of the span.
        if (subParams.StreamType == StreamTypes.Primary)
        {
            streamString = "primary";
            dataRate = new int[] { 0x800, 0x1000, 0x2000, 0x3000, 0x4000 };
            minIndex = 0;
            maxIndex = 4;
        }
        else
        {
            streamString = "secondary";
            dataRate = new int[] { 0x400, 0x800, 0x1000, 0x1800 };
            minIndex = 0;
            maxIndex = 3;
        }
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string resolution = ResolutionFormatter.Format(subParams.VideoResolution);
            int separator = resolution.IndexOf("x");
            // Width is read from index 3 of the formatted string up to the first "x", and height
            // from after the "x" to the end. If there is no "x", IndexOf gives -1 and Substring
            // throws.
            int width = int.Parse(resolution.Substring(3, separator - 3));
            int height = int.Parse(resolution.Substring(separator + 1, resolution.Length - separator - 1));
            string resolutionCode = "104858800";
            // The first matching range wins. For example, 640x480 skips the earlier branches and
            // matches 640 ≤ width < 800 with 480 ≤ height < 592. A size that fits no range, such
            // as 300x100, keeps the default code set above.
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
            // The URL uses conParams.Address exactly as configured, including any port in it, not
            // the parsed host.
            requestUrl = string.Format("http://{0}/goform/audio_video?cmd=set&channel=0&video.{1}.resolution={2}", conParams.Address, streamString, resolutionCode);
            response = CameraHttpClient.DoSimpleGetRequest(credential, requestUrl);
            Logger.WriteMessage("Смена разрешения." + Environment.NewLine + "Запрос: " + requestUrl + Environment.NewLine + "Ответ: " + Environment.NewLine + response);
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // LiveFrameRate goes into the query string as given, with no range check.
            requestUrl = string.Format("http://{0}/goform/audio_video?cmd=set&channel=0&video.{1}.framerate={2}", conParams.Address, streamString, subParams.LiveFrameRate);
            response = CameraHttpClient.DoSimpleGetRequest(credential, requestUrl);
            Logger.WriteMessage("Смена фпс." + Environment.NewLine + "Запрос: " + requestUrl + Environment.NewLine + "Ответ: " + Environment.NewLine + response);
        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            // The target runs linearly from the top of the bitrate table at the range minimum to
            // its bottom at the range maximum. Integer division truncates toward zero. A
            // zero-width range gives the bottom.
            int compressionWidth = subParams.CompressionRange.MaxValue - subParams.CompressionRange.MinValue;
            // Example with the primary table, range 0..100 and level 50: 16384 -
            // 50*(16384-2048)/100 = 16384 - 7168 = 9216.
            int targetRate = compressionWidth == 0 ? dataRate[minIndex] : dataRate[maxIndex] - (subParams.CompressionLevel - subParams.CompressionRange.MinValue) * (dataRate[maxIndex] - dataRate[minIndex]) / compressionWidth;
            int bestRate = dataRate[0];
            int bestDifference = Math.Abs((int) (dataRate[0] - targetRate));
            // Picks the table entry nearest the target, so a level outside the range is clamped to
            // the first or last entry. The comparison is strict, so on a tie the earlier, lower
            // entry is kept. For 9216 the nearest entry is 8192, which is 1024 away.
            for (int i = 0; i < dataRate.Length; i++)
            {
                int difference = Math.Abs(dataRate[i] - targetRate);
                if (bestDifference > difference)
                {
                    bestRate = dataRate[i];
                    bestDifference = difference;
                }
            }
            requestUrl = string.Format("http://{0}/goform/audio_video?cmd=set&channel=0&video.{1}.bitrate={2}", conParams.Address, streamString, bestRate);
            response = CameraHttpClient.DoSimpleGetRequest(credential, requestUrl);
            Logger.WriteMessage("Смена компрессии." + Environment.NewLine + "Запрос: " + requestUrl + Environment.NewLine + "Ответ: " + Environment.NewLine + response);
        }
    }
}
