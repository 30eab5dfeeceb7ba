/*
 * Runs one camera stream over RTSP with RTCP turned off, and strips a four-byte prefix from every
 * video buffer before it becomes a frame. Each session reset parses the port from the address and
 * then picks path /0 or /1 by stream type. Picking a path probes TCP port 10081 and leaves _port
 * at 10081 or 10080. The static SetCameraSettings sends HTTP set requests for resolution, frame
 * rate and bitrate on the "primary" or "secondary" channel. Each request is sent only when the
 * matching uses-camera-setting flag is off, and each is logged with its response.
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

public class PrimarySecondaryFrameProvider : RtspFrameSourceBase
{
    #region Constructors and Destructors

    /// <summary>
    /// The host is the host part of the address, with the whole address passed as the fallback
    /// value.
    /// </summary>
    public PrimarySecondaryFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        EnableRtcp = false;
    }

    #endregion


    #region Methods

    /// <summary>
    /// The parsed port, 80 by default, survives only for stream types other than Primary and Extra,
    /// because the path getters rerun SelectPort. Path2 is assigned before the base reset runs, and
    /// other types leave it unchanged.
    /// </summary>
    protected override bool ResetSession(CancellationToken ct)
    {
        //определяем порт подключения
        _port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        if (subParams.StreamType == Gardalor.StreamTypes.Primary) Path2 = GetPrimaryPath();
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra) Path2 = GetSecondaryPath();

        return base.ResetSession(ct);
    }

    protected override string GetPrimaryPath()
    {
        SelectPort();
        return "/0";
    }

    /// <summary>
    /// The extra stream uses path /1 and goes through the same port probe as the primary path.
    /// </summary>
    protected override string GetSecondaryPath()
    {
        SelectPort();
        return "/1";
    }

    /// <summary>
    /// 10081 is kept only when a TCP connect to it completes. Every failure, whether a socket error
    /// or any other exception, is logged and ends at 10080.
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
            Logger.LogError2(e, "sgdghfgjfkjgdhkyeq");
        }
        _port = 10080;
    }

    /// <summary>
    /// The channel segment is "primary" or "secondary" by stream type. The bitrate tables have 5
    /// and 4 entries, and compressionMaxRange indexes the last entry of each.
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
            subChannel = "primary";
            compressionVariableRange = new int[] { 2048, 4096, 8192, 12288, 16384 };
            compressionMinRange = 0;
            compressionMaxRange = 4;
        }
        else
        {
            subChannel = "secondary";
            compressionVariableRange = new int[] { 1024, 2048, 4096, 6144 };
            compressionMinRange = 0;
            compressionMaxRange = 3;
        }
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string resolutionString = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            int indexX = resolutionString.IndexOf("x");
            // The width is taken from index 3 up to the first x and the height from after it. A
            // code without x, or with non-numeric parts, throws.
            int width = int.Parse(resolutionString.Substring(3, indexX - 3));
            int height = int.Parse(resolutionString.Substring(indexX + 1, resolutionString.Length - indexX - 1));
                // The first range that matches sets res. Sizes outside every range, such as widths
                // under 160, keep this default.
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
            // The frame rate is written into the URL without any check against the camera's
            // limits.
            request = $"http://{conParams.Address}/goform/audio_video?cmd=set&channel=0&video.{subChannel}.framerate={subParams.LiveFrameRate}";
            response = CameraHttpClient3.SendRequest(netCred, request);
            Logger.Log("Смена фпс." + Environment.NewLine +
                                        "Запрос: " + request + Environment.NewLine +
                                        "Ответ: " + Environment.NewLine +
                                        response);
        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            int sqrt = (compressionVariableRange[compressionMinRange] * subParams.CompressionLevel - (subParams.CompressionRange.MaxValue - subParams.CompressionRange.MinValue) * (compressionVariableRange[compressionMaxRange] - compressionVariableRange[compressionMinRange])) / subParams.CompressionLevel;
            int compression = compressionVariableRange[0];
            int min = Math.Abs(compressionVariableRange[0] - sqrt);
            // Picks the entry nearest to sqrt and keeps the earlier entry on a tie. For example,
            // sqrt 3072 on the primary table lies 1024 from both 2048 and 4096, so it gives 2048.
            for (int index = 0; index < compressionVariableRange.Length; ++index)
            {
                int dif = Math.Abs(compressionVariableRange[index] - sqrt);
                // compression starts at the first entry, which stays when it is the nearest.
                if (min <= dif) continue;
                compression = compressionVariableRange[index];
                min = dif;
            }
            // Only the bitrate field is set here, with no bitrate type parameter.
            request = $"http://{conParams.Address}/goform/audio_video?cmd=set&channel=0&video.{subChannel}.bitrate={compression}";
            response = CameraHttpClient3.SendRequest(netCred, request);
            Logger.Log("Смена компрессии." + Environment.NewLine +
                                        "Запрос: " + request + Environment.NewLine +
                                        "Ответ: " + Environment.NewLine +
                                        response);
        }
    }

    /// <summary>
    /// Null and empty buffers are dropped. Every other buffer has its first four bytes skipped, and
    /// only the remainder is passed to FrameSink.TransformToFrame.
    /// </summary>
    protected override void OnVideoData(byte[] buffer, bool isPrimaryStream)
    {
        if (buffer == null || buffer.Length == 0) return;
        FrameSink.TransformToFrame(buffer, 4, buffer.Length - 4);
    }

    #endregion
}
