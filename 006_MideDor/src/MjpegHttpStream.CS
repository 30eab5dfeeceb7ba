using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Collections;
using Basic.Config;
using Basic.Data;
using Basic.Protocols.RtspRtp.Sdp;
using ContBox.Errors;
using Gardalor.Utils;
using System.Collections.Specialized;
using MideDor.VideoServiceProviding;
using System.Web;

public class MjpegHttpStream : MjpegStreamBase
{
    string BuildQueryString()
    {
        NameValueCollection existedParameters = new System.Collections.Specialized.NameValueCollection();

        if (!subParams.IsUsingCamResolutionSetting)
        {
            string newVideoResolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            existedParameters.Add("Resolution", newVideoResolution);
        }
        else
        {
            existedParameters.Add("Resolution", "640x480");
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            existedParameters.Add("Framerate", subParams.LiveFrameRate.ToString());
        }

        if (!subParams.IsUsingCamCompressionSetting)
        {
            if (subParams.CompressionLevel * 10 < 35)
            {
                existedParameters.Add("Quality", "Clarity");
            }
            else if (subParams.CompressionLevel * 10 >= 35 && subParams.CompressionLevel * 10 < 65)
            {
                existedParameters.Add("Quality", "Standard");
            }
            else
            {
                existedParameters.Add("Quality", "Motion");
            }
        }
        else 
        {
            existedParameters.Add("Quality", "Standard");
        }

        string trailingEnding = string.Join("&", Array.ConvertAll(existedParameters.AllKeys,
                                                                   b => string.Format("{0}={1}", HttpUtility.UrlEncode(b), HttpUtility.UrlEncode(existedParameters[b]))));

        return trailingEnding;
    }

    public MjpegHttpStream(ConnectionParameters conParams, SubStreamParameters subParams)
      : base(conParams, subParams)
    { }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

        if (conParams.IsSoundOn)
        {
            Path2 = "/nphVideo?Mode=0&";
        }
        else {
            Path2 = "/nphMotionJpeg?";
        }
        ContentBase = string.Format("http://{0}:{1}{2}{3}", host, port, Path2, BuildQueryString());
        return base.OpenStream(b);
    }

    protected string BuildAudioUrl()
    {
        return null;
    }

    protected string BuildTalkbackUrl()
    {
        return null;
    }
}
