using System.Net;
using System.Xml;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// 006 CameraDevicePlugin.cs names it for the BELRAVIO CI-D series' "Veldedor" and ONVIF+Veldedor formats. The series' live
/// stream on the built Veldedor driver (the ISAPI channel over RTSP of StandardSubStreamProvider), and the settings the
/// type's SetDeviceParameters pushes to the camera first: the ISAPI streaming channel (101 for the main stream, 102
/// otherwise) read, its resolution and frame rate replaced and put back (README: the channel numbers and element names
/// chosen).
/// </summary>
public class CameraStreamV3 : StandardSubStreamProvider
{
    public CameraStreamV3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // The camera keeps its own settings when the channel says so.
        if (subParams.IsUsingCamResolutionSetting && subParams.IsUsingCamFrameRateSetting)
            return;
        var credential = new NetworkCredential(conParams.Login, conParams.Password);
        string url = string.Format("http://{0}/ISAPI/Streaming/channels/{1}", conParams.Address,
            subParams.StreamType == Gardalor.StreamTypes.Main ? "101" : "102");
        var channel = new XmlDocument();
        channel.LoadXml(HttpDeviceHelper.SendRequest(credential, url));
        if (!subParams.IsUsingCamResolutionSetting)
        {
            SetElement(channel, "videoResolutionWidth", subParams.VideoResolution.Width);
            SetElement(channel, "videoResolutionHeight", subParams.VideoResolution.Height);
        }
        if (!subParams.IsUsingCamFrameRateSetting)
            SetElement(channel, "maxFrameRate", subParams.LiveFrameRate * 100);
        HttpDeviceHelper.PutXmlConfig(url, channel, credential);
    }

    private static void SetElement(XmlDocument document, string name, int value)
    {
        foreach (XmlNode node in document.GetElementsByTagName(name))
            node.InnerText = value.ToString();
    }
}
