/*
 * Opens an MPEG-4 audio and video stream over RTSP from a camera, and can set the camera's
 * resolution over HTTP. OpenStream derives host and port from the connection address and sets the
 * path. These fields must be in place before base.OpenStream runs, since the base class opens the
 * session from them. SetCameraSettings is static and needs no open stream. It maps the requested
 * resolution to one of three camera codes and posts it to a video-settings CGI, and it logs both
 * the request and the reply.
 */
using System;
using Gardalor.Frames;
using RawMPEG4Frame = Gardalor.Frames.Video.RawMPEG4Frame;
using RawMPEG4IFrame = Gardalor.Frames.Video.RawMPEG4IFrame;
using RawMPEG4PFrame = Gardalor.Frames.Video.RawMPEG4PFrame;
using Gardalor.Frames.Video;
using IBytesMemoryManager = Gardalor.IBytesMemoryManager;
using Basic.Utils;
using Basic;
using ConnectionParameters = Gardalor.RealTimeFrameProviding.ConnectionParameters;
using SubStreamParameters = Gardalor.RealTimeFrameProviding.SubStreamParameters;
using NetworkCredential = System.Net.NetworkCredential;

public class Mpeg4Camera : AudioVideoRtspSourceBase
{
    public Mpeg4Camera(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        host = NetworkAddressHelper.GetAddressPart(this.conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        // Port 554 is used when the address has no port. A non-numeric port part makes int.Parse
        // throw.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(this.conParams.Address, Basic.Utils.Network.AddressPart.Port, "554"));
        Path2 = "/mpeg4";
        return base.OpenStream(token);
    }

    protected string GetExtraHeader()
    {
        return null;
    }

    protected string GetExtraQuery()
    {
        return null;
    }

    static public void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

        // If the camera is meant to keep its own resolution setting, the method sends nothing.
        if (subParams.IsUsingCamResolutionSetting == false)
        {
            string localResArg = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            // Accepted sizes and their codes are 320x240 to "2", 640x480 to "1" and 1280x960 to
            // "0". Anything else is logged, and the method returns with no request sent.
            if (localResArg == "320x240")
            {
                localResArg = "2";
            }
            else if (localResArg == "640x480")
            {
                localResArg = "1";
            }
            else if (localResArg == "1280x960")
            {
                localResArg = "0";
            }
            else
            {
                Logger.Log("Недопустимое разрешение: " + localResArg);
                return;
            }

            string content = String.Format("v_type=2&dd_res={0}&dd_reverse=0&ezoom=1", localResArg);
            string request = String.Format("http://{0}/cgi-bin/ns_video_set.cgi", conParams.Address);
            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + request);
            // The reply text is logged as returned. No check of its content is made here.
            string result = CameraHttpClient3.SendRequest(nc, request, content, System.Text.Encoding.ASCII);
            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + result);
        }
    }
}
