/*
 * Opens the camera's RTSP stream after choosing its path and port, then hands off to the base RTSP
 * provider. OpenStream picks the main path, or for the alternative stream the second-channel path,
 * but only if the camera's network page mentions a second stream. The port comes from an
 * externally defined override, else from the page's rtsp_port field, else from 0x22a. Both lookups
 * share one page, fetched at most once per instance through the lazy field.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Sanyo.Basic.Parser;
using System;
using System.Security.Cryptography;
using System.Threading;
using SanyoRtspStream = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

public class H264StreamProvider5 : SanyoRtspStream
{
    // fields
    private readonly Lazy<string[]> ConfigPageLines;

    // The camera's network page (cgi-bin/net.cgi, as the HD4600 drivers read it): its rtsp_port field and its
    // "stream 2" line, read once, on the first connect.
    public H264StreamProvider5(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // A null page becomes a single empty line, so both lookups fall through to their defaults.
        this.ConfigPageLines = new Lazy<string[]>(() => (CameraUrlHelper.MakeGetHtml(credentials, conParams.Address) ?? string.Empty).Split(new[] { "\r\n" }, StringSplitOptions.None));
    }

    // methods
    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        // Any other stream type leaves auxiliaryText as the base already set it.
        if (base.subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            base.auxiliaryText = this.GetPrimaryStreamPath();
        }
        else if (base.subParams.StreamType == Gardalor.StreamTypes.Alternative)
        {
            base.auxiliaryText = this.GetSecondaryStreamPath();
        }
        base.port = this.GetRtspPort();
        // Its old base (SanyoRtspStream, on an H.264 depacketizer) took H.264 whatever the channel's format.
        base.StreamOptions4.VideoFormat = Gardalor.Config.VideoStreamFormats.H264;
        return base.OpenStream(cancellationToken);
    }

    protected string GetPrimaryStreamPath()
    {
        return "/VideoInput/1/h264/1";
    }

    protected string GetSecondaryStreamPath()
    {
        bool flag = false;
        for (int i = 0; i < this.ConfigPageLines.Value.Length; i++)
        {
            if (IntParser.Contains(this.ConfigPageLines.Value[i], "stream 2"))
            {
                flag = true;
                break;
            }
        }
        if (flag)
        {
            return "/VideoInput/1/h264/2";
        }
        return this.GetPrimaryStreamPath();
    }

    private int GetRtspPort()
    {
        // The override stored under key 0x22a wins over the page, even when the page lists another
        // port.
        if (base.conParams.ExternalNetworkPortStorage[0x22a].IsExternallyDefined)
        {
            return base.conParams.ExternalNetworkPortStorage[0x22a].PortValue;
        }
        for (int i = 0; i < this.ConfigPageLines.Value.Length; i++)
        {
            if (this.ConfigPageLines.Value[i].Contains("<INPUT type=\"text\" name=\"rtsp_port\" value="))
            {
                string s = TextParser.GetFieldValue(this.ConfigPageLines.Value[i], "value=", new char[] { '"' }, new char[] { '"' });
                // The quoted text after value= is parsed as it stands; a non-numeric value makes
                // int.Parse throw and fails the open.
                return int.Parse(s);
            }
        }
        return 0x22a;
    }

    public new static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
    }
}
