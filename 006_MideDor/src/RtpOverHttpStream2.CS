using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Collections;
using Basic.Data;
using Basic.Protocols.RtspRtp.Sdp;
using Gardalor.Utils;
using System.Collections.Specialized;
using System.Web;

public class RtpOverHttpStream2 : RtpOverHttpStreamBase
{
  string BuildQueryString()
  {
    NameValueCollection existedParameters = new System.Collections.Specialized.NameValueCollection();
    string initialVideoResolution = string.Empty;
    string attachingParams = string.Empty;
    if (!subParams.IsUsingCamResolutionSetting)
    {
      initialVideoResolution = ResolutionFormatter.Format(subParams.VideoResolution);
    }
    else {
      initialVideoResolution = "640x480";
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

    if (existedParameters.Count > 0)
    {
      initialVideoResolution += "&";
    }

    attachingParams = initialVideoResolution + string.Join("&", Array.ConvertAll(existedParameters.AllKeys,
                                                                     b => string.Format("{0}={1}", HttpUtility.UrlEncode(b), HttpUtility.UrlEncode(existedParameters[b]))));
    return attachingParams;
  }

  public RtpOverHttpStream2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  { }

  protected override bool PrepareConnection()
  {
    Host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
    Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

    if (conParams.IsSoundOn)
    {
      Path = "/rtpOverHttp?Url=nphMpeg4/g726-";
    }
    else
    {
      Path = "/rtpOverHttp?Url=nphMpeg4/nil-";
    }
    ContentBase = string.Format("http://{0}:{1}{2}{3}", Host, Port, Path, BuildQueryString());

    return base.PrepareConnection();
  }

  protected override string BuildAudioUrl()
  {
    return null;
  }

  protected override string BuildTalkbackUrl()
  {
    return null;
  }
} 
