/*
 * Streams video over RTSP on TCP port 554, first asking the camera's capability CGI over HTTP
 * which URL scheme it uses. OpenStream creates the motion and digital input helpers when those
 * features are on, then opens the base stream. OnRawChunkReceived decodes each raw chunk as text
 * and passes the MOTION: and ALARM: values to those helpers. ClearSources frees the helpers after
 * the base cleanup.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows;
using System.Text;

using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Data;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.AVTech.IO;
using AVTech_DetectionHelper = CameraStreaming.DataPresenceDetector;

internal class AvtechRtspStream : RtspFrameProvider
{
    AVTech_DetectionHelper detectionHelper;
    AVTech_DigitalInputsHelper digitalInputsHelper;
    private readonly CgiWebClient httpRequestSender = new CgiWebClient();
    /// <summary>
    /// A match for this line in the capability response selects the newer, profile-based URL
    /// scheme.
    /// </summary>
    private readonly Regex profilesCountRegex = new Regex(@"Video\.Profile\.Count=(?<profilesCount>\d+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
    /// <summary>
    /// The lookbehind keeps "MOTION:" out of the match, so Value holds only the digits; for
    /// example, "MOTION:3" gives "3".
    /// </summary>
    private readonly Regex motionRegex = new Regex(@"(?<=MOTION:)\d+", RegexOptions.Multiline | RegexOptions.IgnoreCase);
    /// <summary>
    /// Same form, for "ALARM:" values.
    /// </summary>
    private readonly Regex alarmRegex = new Regex(@"(?<=ALARM:)\d+", RegexOptions.Multiline | RegexOptions.IgnoreCase);

    public AvtechRtspStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // The fixed user agent and TCP-only transport are set once per instance, before any stream
        // is opened.
        StreamOptions4.SetUserAgent("AVTECH Application (LIVE555 Streaming Media v2007.01.17)");
        StreamOptions4.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        // Called with 80, the standard HTTP port, before the helpers are created; the RTSP port
        // comes from GetTcpPort.
        SetServerAndPort(80);

        if (base.ConParams.IsCamMDEnabled)
        {
            // Each helper is created only under the same flag that OnRawChunkReceived and
            // ClearSources check again.
            detectionHelper = new AVTech_DetectionHelper(base.ConParams, OnMotionDetected, OnNoMotionDetected);
            detectionHelper.Initialize();
        }

        if (base.ConParams.IsIOProcessingOn)
        {
            digitalInputsHelper = new AVTech_DigitalInputsHelper(OnInputSignalLevelChanged);
        }

        return base.OpenStream(cancellationToken);
    }

    protected override Int32 GetTcpPort()
    {
        return 554;
    }

    /// <summary>
    /// Makes an HTTP round trip to the camera on every call. The new scheme is
    /// "/live/video{audio}/{profile}"; for example, sound on with a main stream on the camera
    /// profile setting gives "/live/video_audio/profile1".
    /// </summary>
    protected override String GetMediaPath()
    {
        string url = "/live/video{0}/{1}";
        string profile = "";
        string audioMarker = "";

        CgiRequest2 request = new CgiRequest2(base.ConParams, "/cgi-bin/nobody/Capability.cgi?action=get");
        var httpRequest = WebRequestFactory.CreateWebRequest(request);
        string response = httpRequestSender.DownloadString(httpRequest);
        Match matchProfileCount = profilesCountRegex.Match(response);
        if (matchProfileCount.Success == true)//new models
        {
            // A user-chosen profile is used as given. Otherwise main and extra streams map to
            // profile1 and profile2, and any other stream type leaves the profile empty, giving
            // "/live/video/" when sound is off.
            if (subParams.IsUsingCamProfileSetting == false)
                profile = subParams.Profile;
            else
            {
                if (base.SubParams.StreamType == Gardalor.StreamTypes.Main)
                    profile = "profile1";
                if (base.SubParams.StreamType == Gardalor.StreamTypes.Extra)
                    profile = "profile2";
            }

            if (base.ConParams.IsSoundOn == true)
                audioMarker = "_audio";

            return String.Format(url, audioMarker, profile);
        }

        //old models
        url = "/live/{0}{1}{2}";
        string format = "";
        if (base.SubParams.StreamFormat == VideoStreamFormats.H264)
            format = "h264";
        if (base.SubParams.StreamFormat == VideoStreamFormats.Mpeg4)
            format = "mpeg4";
        if (base.SubParams.StreamFormat == VideoStreamFormats.Mjpeg)
            format = "mjpeg";

        if (subParams.IsUsingCamProfileSetting == false)
        {
            // Takes the word before ":WIDTHxHEIGHT". If there is no such part the result is empty
            // and no slash is added, so MPEG-4 without sound gives "/live/mpeg4".
            profile = System.Text.RegularExpressions.Regex.Match(subParams.Profile, @"(\w+)(?=:\d+x\d+)").Value;
            if (string.IsNullOrEmpty(profile) == false)
                profile = "/"+profile;
        }
        else
        {
            // Under the camera's profile setting, main and extra streams use the SXGA and VGA
            // paths.
            if (base.SubParams.StreamType == Gardalor.StreamTypes.Main)
                profile = "/SXGA";
            if (base.SubParams.StreamType == Gardalor.StreamTypes.Extra)
                profile = "/VGA";
        }

        if (base.ConParams.IsSoundOn)
            audioMarker = "_ulaw";

        return String.Format(url, format, audioMarker, profile);
    }

    protected override void OnRawChunkReceived(ByteDataChunk dataChunk)
    {
        // Each chunk is decoded as UTF-8 text; an empty result skips both checks.
        string query = Encoding.UTF8.GetString(dataChunk.Buffer, dataChunk.BeginOffset, dataChunk.Length);
        if (base.ConParams.IsCamMDEnabled && string.IsNullOrEmpty(query) == false)
        {
            // When no "MOTION:" value is present, Match.Value is an empty string, and that empty
            // string is still passed to the helper that OpenStream created under the same flag.
            Match matchAVtechMD = motionRegex.Match(query);
            detectionHelper.ProcessDetectionData(matchAVtechMD.Value);
        }

        if (base.ConParams.IsIOProcessingOn && string.IsNullOrEmpty(query) == false)
        {
            // Same for "ALARM:", handled by the digital inputs helper created in OpenStream.
            Match matchAVtechAlarm = alarmRegex.Match(query);
            digitalInputsHelper.ProcessAlarmInData(matchAVtechAlarm.Value);
        }
    }

    protected override void ClearSources()
    {
        // The base cleanup runs first, then each helper is freed; the null checks cover a stream
        // whose OpenStream never created that helper.
        base.ClearSources();
        if (conParams.IsCamMDEnabled && detectionHelper != null)
            detectionHelper.FreeResources();
        if (conParams.IsIOProcessingOn && digitalInputsHelper != null)
            digitalInputsHelper.FreeResources();
    }
}
