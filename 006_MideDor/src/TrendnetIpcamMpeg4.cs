/*
 * Requests the MPEG-4 ACVS stream from the camera, picking the profile path from the stream type
 * before Mpeg4CameraBase resets the decoder and sends the request. The static SetCameraSettings
 * needs no instance: it posts resolution and frame-rate changes to the admin CGI with digest
 * authentication, one request per setting, and logs each reply.
 */
using System;
using System.Net;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class TrendnetIpcamMPEG4 : Mpeg4CameraBase
{
    public TrendnetIpcamMPEG4(ConnectionParameters conParams,
                            SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool SendRequest()
    {
        Host = NetworkAddressHelper.SplitAddress(conParams.Address, AddressPart.Host, conParams.Address);
        Port = Int32.Parse(NetworkAddressHelper.SplitAddress(conParams.Address, AddressPart.Port, "80"));

        // Live1 maps to profile 1 and Live2 to profile 2; any other type keeps the previous Path.
        if (subParams.StreamType == StreamTypes.Live1)
        {
            Path = GetPrimaryPath();
        }
        else if (subParams.StreamType == StreamTypes.Live2)
        {
            Path = GetSecondaryPath();
        }
        ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);

        return base.SendRequest();
    }

    protected override string GetPrimaryPath()
    {
        return @"/video/ACVS.cgi?profileid=1";
    }

    protected override string GetSecondaryPath()
    {
        return @"/video/ACVS.cgi?profileid=2";
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential cred = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.SplitAddress(conParams.Address, AddressPart.Host, conParams.Address);
        // Int32.Parse throws FormatException when the port part of Address is not numeric.
        int port = Int32.Parse(NetworkAddressHelper.SplitAddress(conParams.Address, AddressPart.Port, "80"));

        string uri = null;
        string contentOfPost = null;
        string trendnetParamPrefix = null;

        // The prefix picks which profile's fields are set: Live1 writes scale1/fps1, and any other
        // type writes scale2/fps2.
        if (subParams.StreamType == StreamTypes.Live1)
            trendnetParamPrefix = "1";
        else
            trendnetParamPrefix = "2";

        #region resolutuion setting

        if (!subParams.IsUsingCamResolutionSetting)
        {
            int indexOfX = ResolutionFormatter.Normalize(subParams.VideoResolution).IndexOf("x");
            // Width is read between index 3 and the first 'x'. For example, 'abc1280x720' gives
            // IndexOf 7, Substring(3, 4) and width 1280. A string with no 'x' makes Substring
            // throw.
            int width = Int32.Parse(ResolutionFormatter.Normalize(subParams.VideoResolution).Substring(3, indexOfX - 3));

            // The POST goes to the full Address, which may carry its own port.
            uri = string.Format(@"http://{0}{1}", conParams.Address, @"/eng/admin/adv_audiovideo.cgi");
            // 160-319 maps to scale 2, 320-639 to 1, and 640 and up to 0. Widths under 160 match
            // no branch, so contentOfPost stays null and no resolution request is sent.
            if (width >= 160 && width < 320)
            {
                contentOfPost = string.Format("scale{0}={1}", trendnetParamPrefix, 2);
            }
            else if (width >= 320 && width < 640)
            {
                contentOfPost = string.Format("scale{0}={1}", trendnetParamPrefix, 1);
            }
            else if (width >= 640)
            {
                contentOfPost = string.Format("scale{0}={1}", trendnetParamPrefix, 0);
            }

            // Width 1280 on Live2 posts scale2=0. When no body was built, the POST is skipped
            // entirely.
            if (contentOfPost != null)
            {
                string restul = HttpHelper3.SendPostRequestWithStandardDigestAuth(cred, uri, contentOfPost, System.Text.Encoding.ASCII);
                Logger.WriteLine(@"Смена разрешения." + Environment.NewLine +
                                 @"Запрос: " + uri + Environment.NewLine +
                                 @"Ответ: " + Environment.NewLine + restul);
            }
        }
        #endregion
        #region live frame rate setting

        // Frame rate is posted in its own request after any resolution change; a LiveFrameRate of
        // 25 on Live1 sends fps1=25.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            uri = string.Format(@"http://{0}{1}", conParams.Address, @"/eng/admin/adv_audiovideo.cgi");
            contentOfPost = string.Format("fps{0}={1}", trendnetParamPrefix, subParams.LiveFrameRate);
            string restul = HttpHelper3.SendPostRequestWithStandardDigestAuth(cred, uri, contentOfPost, System.Text.Encoding.ASCII);
            Logger.WriteLine(@"Смена фпс." + Environment.NewLine +
                             @"Запрос: " + uri + Environment.NewLine +
                             @"Ответ: " + Environment.NewLine + restul);
        }
        #endregion
    }
}
