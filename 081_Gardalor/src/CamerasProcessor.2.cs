/*
 * Serves the camera and device list without authentication by serializing the result of
 * XmlCamerasDevicesPreparer as indented UTF-8 XML directly into the response stream, then closing
 * the stream and the response.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Gardalor.ClientServer;
using Gardalor.Config;

[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "cameras", RequestProcessorType = typeof(CamerasProcessor))]
internal class CamerasProcessor : RequestProcessorBase
{
  public CamerasProcessor()
  {

  }

  public override void ProcessRequest()
  {
    var dcls = new XmlSerializer(typeof(XmlCameras), "http://www.brirarel.com");
    var camsAndDevices = XmlCamerasDevicesPreparer.GetCamerasDevices();

    var eSettings = new XmlWriterSettings
      {
        Indent = true,
        IndentChars = "  ",
        NewLineChars = "\r\n",
        Encoding = Encoding.UTF8,
      };
    var x = XmlWriter.Create(HttpResponse.OutputStream, eSettings);

    dcls.Serialize(x, camsAndDevices);

    // The response is finished here, so nothing can be written after these two calls.
    HttpResponse.OutputStream.Close();
    HttpResponse.Close();
  }
}
