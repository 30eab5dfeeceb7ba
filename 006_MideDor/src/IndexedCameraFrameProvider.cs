/*
 * Runs one camera stream over RTSP and, separately, pushes stream settings to the camera over
 * HTTP. Each session reset reads the port from the address and then picks the stream path by
 * stream type. Picking a path probes TCP port 10081 on the host and leaves _port at 10081 or
 * 10080. The static SetCameraSettings does not touch any session: it sends up to three HTTP set
 * requests, for resolution, frame rate and bitrate. Each request is sent only when its
 * uses-camera-setting flag is off, and each is logged with its response.
 */
#region Usings

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

#endregion

public class IndexedCameraFrameProvider : RtspFrameSourceBase
{
    #region Constructors and Destructors

    /// <summary>
    /// Passes the whole address as the fallback value when the host part is looked up.
    /// </summary>
    public IndexedCameraFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        client.UseKeepAlive = false;
    }

    #endregion


    #region Methods

    /// <summary>
    /// _port is first parsed from the address, with 80 when no port is given, and int.Parse throws
    /// if the port part is not a number. For Primary and Extra streams the path getter then
    /// overwrites _port through SelectPort, so only other stream types keep the parsed port. For
    /// those other types Path2 also keeps its previous value. The base call comes last so that it
    /// runs with both values already set.
    /// </summary>
    protected override bool ResetSession(CancellationToken ct)
    {
        //определяем порт подключения
        _port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        if (subParams.StreamType == Gardalor.StreamTypes.Primary) Path2 = GetPrimaryPath();
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra) Path2 = GetSecondaryPath();

        return base.ResetSession(ct);
    }

    /// <summary>
    /// Both path getters run the port probe as a side effect, so every call may open and block on a
    /// TCP connection.
    /// </summary>
    protected override string GetPrimaryPath()
    {
        SelectPort();
        return "/0";
    }

    /// <summary>
    /// The extra stream uses path /2 and goes through the same port probe as the primary path.
    /// </summary>
    protected override string GetSecondaryPath()
    {
        SelectPort();
        return "/2";
    }

    /// <summary>
    /// _port stays at 10081 only when the connect completes. A SocketException is logged as a
    /// fallback notice and any other exception is logged with its details. Both of those cases end
    /// at 10080. The probe connection is closed straight away and carries no data.
    /// </summary>
    void SelectPort()
    {
        try
        {
            using (TcpClient client = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled))
            {
                client.Connect(host, 10081);
                client.Close();
            }
            _port = 10081;
            return;
        }
        catch (SocketException)
        {
            Logger.Log("Не удалось открыть порт 10081, возможно другая прошивка или порт закрыт, пробуем 10080");
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, "sgdghfgjfkjgdhkyeq");
        }
        _port = 10080;
    }

    /// <summary>
    /// Each URL is built from conParams.Address as given, port included, and the credentials come
    /// from the login and password. The stream type picks the channel segment, "0" for primary and
    /// empty otherwise. It also picks the bitrate table: 13 entries for primary and 10 otherwise.
    /// compressionMaxRange is the last index of the chosen table.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential netCred = new NetworkCredential(conParams.Login, conParams.Password);
        string hostName = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        string response = null;
        string request = null;
        string subChannel = null;
        int[] compressionVariableRange = null;
        int compressionMinRange;
        int compressionMaxRange = 0;
        if (subParams.StreamType == Gardalor.StreamTypes.Primary)
        {
            subChannel = "0";
            compressionVariableRange = new int[] { 256, 384, 512, 768, 1024, 1280, 1536, 1792, 2048, 3072, 4096, 6144, 8192 };
            compressionMinRange = 0;
            compressionMaxRange = 12;
        }
        else
        {
            subChannel = "";
            compressionVariableRange = new int[] { 16, 32, 64, 128, 256, 384, 512, 768, 1024, 1536 };
            compressionMinRange = 0;
            compressionMaxRange = 9;
        }
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string resolutionString = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            int indexX = resolutionString.IndexOf("x");
            // The width is read from index 3 up to the first x and the height is everything after
            // that x, so the code needs three leading characters before the width. A missing x or
            // a non-numeric part throws.
            int width = int.Parse(resolutionString.Substring(3, indexX - 3));
            int height = int.Parse(resolutionString.Substring(indexX + 1, resolutionString.Length - indexX - 1));
                // The first matching range wins. A size that matches none of them, such as any
                // width below 160 or a width of 1600 or more with a height under 1200, keeps this
                // default, which equals the top range's value.
                string res = "104858800";
                if ((width >= 160) && (width < 256) && (height >= 112) && (height < 144)) res = "10485872";
                else if ((width >= 256) && (width < 320) && (height >= 144) && (height < 192)) res = "16777360";
                else if ((width >= 256) && (width < 320) && (height >= 192)) res = "16777408";
                else if ((width >= 320) && (width < 480) && (height >= 176) && (height < 240)) res = "20971696";
                else if ((width >= 320) && (width < 480) && (height >= 240) && (height < 272)) res = "20971760";
                else if ((width >= 480) && (width < 640) && (height >= 272) && (height < 368)) res = "31457552";
                else if ((width >= 480) && (width < 640) && (height >= 368) && (height < 480)) res = "31457648";
                else if ((width >= 640) && (width < 800) && (height >= 368) && (height < 480)) res = "41943408";
                else if ((width >= 640) && (width < 800) && (height >= 480) && (height < 592)) res = "41943520";
                else if ((width >= 800) && (width < 1024) && (height >= 480) && (height < 592)) res = "52429280";
                else if ((width >= 800) && (width < 1024) && (height >= 592) && (height < 768)) res = "52429392";
                else if ((width >= 1024) && (width < 1280) && (height >= 768)) res = "67109632";
                else if ((width >= 1280) && (width < 1600) && (height >= 720) && (height < 960)) res = "83886800";
                else if ((width >= 1280) && (width < 1600) && (height >= 960) && (height < 1200)) res = "83887040";
                else if ((width >= 1600) && (height >= 1200)) res = "104858800";
                request = $"http://{conParams.Address}/goform/audio_video?cmd=set&channel=0&video.{subChannel}.resolution={res}";
                response = CameraHttpClient3.SendRequest(netCred, request);
                Logger.Log("Смена разрешения." + Environment.NewLine +
                                        "Запрос: " + request + Environment.NewLine +
                                        "Ответ: " + Environment.NewLine +
                                        response);
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // LiveFrameRate goes into the URL unchanged, with no range check.
            request = $"http://{conParams.Address}/goform/audio_video?cmd=set&channel=0&video.{subChannel}.framerate={subParams.LiveFrameRate}";
            response = CameraHttpClient3.SendRequest(netCred, request);
            Logger.Log("Смена фпс." + Environment.NewLine +
                                        "Запрос: " + request + Environment.NewLine +
                                        "Ответ: " + Environment.NewLine +
                                        response);
        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            // Maps the compression level linearly from the top bitrate at the range minimum to the
            // bottom one at the range maximum; a zero-width range gives the bottom one.
            int compressionWidth = subParams.CompressionRange.MaxValue - subParams.CompressionRange.MinValue;
            // With CompressionRange 0 to 100 and level 50 on the primary table, integer arithmetic
            // gives 8192 - 50 * (8192 - 256) / 100 = 8192 - 3968 = 4224.
            int sqrt = compressionWidth == 0 ? compressionVariableRange[compressionMinRange] : compressionVariableRange[compressionMaxRange] - (subParams.CompressionLevel - subParams.CompressionRange.MinValue) * (compressionVariableRange[compressionMaxRange] - compressionVariableRange[compressionMinRange]) / compressionWidth;
            int compression = compressionVariableRange[0];
            int min = Math.Abs(compressionVariableRange[0] - sqrt);
            // Scans for the table entry nearest to sqrt, and the strict comparison keeps the
            // earlier entry on a tie. For example, 4224 gives 4096, and 320, which lies 64 from
            // both 256 and 384, gives 256.
            for (int index = 0; index < compressionVariableRange.Length; ++index)
            {
                int dif = Math.Abs(compressionVariableRange[index] - sqrt);
                // compression starts at the first entry, which stays when it is the nearest.
                if (min <= dif) continue;
                compression = compressionVariableRange[index];
                min = dif;
            }
            // The chosen bitrate is sent together with brtype=1 in the same request.
            request = $"http://{conParams.Address}/goform/audio_video?cmd=set&channel=0&video.{subChannel}.bitrate={compression}&video.{subChannel}.brtype=1";
            response = CameraHttpClient3.SendRequest(netCred, request);
            Logger.Log("Смена компрессии." + Environment.NewLine +
                                        "Запрос: " + request + Environment.NewLine +
                                        "Ответ: " + Environment.NewLine +
                                        response);
        }

    }

    #endregion
}
